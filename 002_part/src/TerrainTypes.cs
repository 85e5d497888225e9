using System; // " [System.Serializable] "

/// <summary>
/// The enum of terrain type shapes.
/// </summary>
[System.Serializable()]
public enum TerrainTypes
{
	/// <summary>
	/// Numbered by order from zero; append new shapes to keep stored values.
	/// </summary>
	Island, 
	StraightWall, 
	CurvedWall, 
	CraterWall, 
}
