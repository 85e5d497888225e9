using System; // " [System.Serializable] "

/// <summary>
/// The enum of face states possibilities for the Moonster.
/// </summary>
[System.Serializable()]
public enum MoonsterFaceStates
{
	/// <summary>
	/// Values are explicit so Unity keeps stored faces when entries move; add new faces at the end
	/// with the next number, 19, never reusing one.
	/// </summary>
	face_bump_front = 0,
	face_crying_front = 1,
	face_grin_front = 2,
	face_happy_front = 3,
	face_happy_right = 4,
	face_happy_up = 5,
	face_normal_front = 6,
	face_sleeping_front = 7,
	face_sobbing_front = 8,
	face_worried_back = 9,
	face_worried_front = 10,
	face_worried_right = 11,
	face_proud_front = 12,
	face_tough_front = 13,
	face_disappointed_front = 14,
	face_mad_front = 15,
	face_laughing_front = 16,
	face_fierce_left = 17,
	face_fierce_right = 18,
}
