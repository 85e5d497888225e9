/*
 * Tutorial fail reasons; None is 0, the default for unassigned values.
 */
using System; // " [System.Serializable] "

[System.Serializable()]
public enum TutorialFailReasons
{
	None = 0,
	Reverse = 1,
	Off = 2,
	Weak = 3,
	Inaccurate = 4,
}
