using System; // " [System.Serializable] "

/// <summary>
/// The enum of possible Moonster talk types.
/// </summary>
[System.Serializable()]
public enum SayingTypes
{
	/// <summary>
	/// Zero is the default, so unset sayings count as Normal.
	/// </summary>
	Normal = 0,
	Instruction = 1,
	FailFeedback = 2,
}
