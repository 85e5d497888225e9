using System; // " [System.Serializable] "

/// <summary>
/// The enum of terrain sizes categories.
/// </summary>
[System.Serializable()]
public enum WallSizes
{
	/// <summary>
	/// Numbered by order, Large is 0; inserting sizes shifts stored values.
	/// </summary>
	Large, 
	Medium, 
	Small,
}
