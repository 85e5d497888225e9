/*
 * Holds one coach saying's text, face, position, type and extra effects, and derives its sequence
 * index from the GameObject name.
 */
using UnityEngine;

public class MoonsterCoachSaying : MonoBehaviour {
	public string saying;
	public MoonsterFaceStates face;
	public CoachPositions coachPosition;
	public SayingTypes type;
	public CoachSignTypes showSign = CoachSignTypes.None;
	public bool showOverview;
	public bool showDragAnimation;
	public bool showRedoFinger;
	public bool showLightBox;
	
	public AudioClip soundFile;
	
	private int _index;
	
	public int index {
		get { return _index; }
	}
	
	public void Awake() {
		// "Saying3" parses to 3 and "SayingI2" to 2. Any name containing "F" gets -1 instead.
		if (!gameObject.name.Contains("F")) {
			_index = int.Parse(gameObject.name.Replace("Saying", string.Empty).Replace("I", string.Empty));
		} else {
			_index = -1;
		}
	}

	public void Start () {
	
	}
	
	public void Update () {
	
	}
}
