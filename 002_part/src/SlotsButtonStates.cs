/*
 * Names the four slots button states with fixed integer values.
 */
using System; // " [System.Serializable] "

[System.Serializable()]
public enum SlotsButtonStates
{
	Skip = 0,
	SpinPrimary = 1,
	SpinSecondary = 2,
	Play = 3,
}
