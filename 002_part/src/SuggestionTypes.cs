/*
 * Eight suggestion kinds, pinned to explicit integers 0 through 7.
 */
using System; // " [System.Serializable] "

[System.Serializable()]
public enum SuggestionTypes
{
	MyTurn = 0,
	NewGameFriend = 1,
	NewGameRandom = 2,
	Nudge = 3,
	FacebookConnect = 4,
	Invite = 5,
	Share = 6,
	NextButton = 7,
}
