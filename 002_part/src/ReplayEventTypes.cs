/*
 * Replay event kinds, numbered implicitly from zero, so none equals 9.
 */
using System; // " [System.Serializable] "

[System.Serializable()]
public enum ReplayEventTypes
{
	dragTail,
	collision,
	teleport,
	theft,
	redo,
	turnFeedback,
	turnOver,
	dropMine,
	boost,
	none, 
	runAi,
	powerupCollected,
	powerupExpired,
}
