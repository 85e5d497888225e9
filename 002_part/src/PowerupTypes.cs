using System; // " [System.Serializable] "

/// <summary>
/// The enum of the possible powerup types in the game, including an undefined and a none stand-ins and the super types.
/// </summary>
[System.Serializable()]
public enum PowerupTypes
{
	/// <summary>
	/// Zero is the default of an unset field, so new data holds Undefined, while None has its own
	/// value, 1.
	/// </summary>
	Undefined = 0,
	None = 1,
	Randomize = 2,
	Respawn = 3,
	BulletTime = 4,
	Thief = 5,
	Booster = 6,
	Magnet = 7,
	Shield = 8,
	Mines = 9,
	Guide = 10,
	AiPlayer = 11,
	SuperJackpot = 12,
	SuperSundrop = 13,
	Multiply = 14,
	Ghost = 15,
	Bouncy = 16,
	ForceField = 17,
}
