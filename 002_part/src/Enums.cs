/*
 * Declares the int-backed, serializable enums used across the game. They cover ad providers,
 * analytics event kinds, on-screen annotation and coach-sign kinds, chapter logic and chapter
 * state, a constraint axis, touch-control states and history record/playback mode.
 */
using System;

[System.Serializable]
public enum AdProviderTypes : int {
	None = 0,
	RevMob = 1,
	ChartBoost = 2,
}

[System.Serializable]
public enum AnalyticsEventTypes : int {
	Design = 0,
	Business = 1,
	Quality = 2,
}

[System.Serializable]
public enum AnnotationDirections : int {
	Auto = 0,
	Left = 1,
	Right = 2,
}

[System.Serializable]
public enum AnnotationTypes : int {
	Loony = 0,
	FinishLine = 1,
	Sundrop = 2,
	Pullbar = 3,
	Jackpot = 4,
	Tank = 5,
	Score = 6,
	PowerSwitch = 7,
	ForceField = 8,
	MineDepot = 9,
	Collectible = 10,
}

[System.Serializable]
public enum ChapterLogicTypes : int {
	None = 0,
	FirstPull = 1,
	Sundrop = 2,
	Jackpot = 3,
	Home = 4,
}

[System.Serializable]
public enum ChapterState : int {
	Sequence = 0,
	Waiting = 1,
	FailFeedback = 2,
}

[System.Serializable]
public enum CoachPositions : int {
	UpperRight = 0,
	LowerLeft = 1,
}

[System.Serializable]
public enum CoachSignTypes : int {
	None = 0,
	Tank = 1,
	Overview = 2,
	Pullbar = 3,
	Score = 4,
	PowerSwitch = 5,
	ForceField = 6,
	MineDepot = 7,
	Collectible = 8,
}

[System.Serializable]
public enum ConstraintAxis : int {
	X = 0,
	Y = 1,
	Z = 2,
}

/// <summary>
/// The states a touch handler moves through: waiting for one or two fingers, moving the character,
/// zooming or rotating the camera, and waiting for every finger to lift.
/// </summary>
[System.Serializable]
public enum ControlState : int {
	WaitingForFirstTouch = 0,
	WaitingForSecondTouch = 1,
	MovingCharacter = 2,
	WaitingForMovement = 3,
	ZoomingCamera = 4,
	RotatingCamera = 5,
	WaitingForNoFingers = 6,
}

[System.Serializable]
public enum HistoryItemMode : int {
	recording = 0,
	playing = 1,
}
