/*
 * Names the two popup kinds with fixed, serializable integer values.
 */
using System; // " [System.Serializable] "

[System.Serializable()]
public enum PopupTypes
{
	NoNetworkPopup = 0,
	ReconnectPopup = 1,
}
