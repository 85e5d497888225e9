using System; // " [System.Serializable] "

/// <summary>
/// The enum of the x and y axis our gem can move.
/// </summary>
[System.Serializable()]
public enum MovmentAxis
{
	/// <summary>
	/// Numbered by order, x is 0; reordering changes stored axes.
	/// </summary>
	x, 
	y 
}
