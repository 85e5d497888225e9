/*
 * Makes a brick that breaks when it is hit. A collision plays a random hit clip, moves the brick
 * and its highlight onto the disabled layer, and bursts 30 confetti pieces outward. show puts both
 * back on the obstacle layer, so the brick can be restored without being recreated. A random
 * palette colour is used for the brick at Start and for each confetti piece.
 */
using UnityEngine;
using Holoville.HOTween;

public class ExplodingBrick: MonoBehaviour {
	
	public bool isDestoryed;
	
	public AudioClip[] hitSound;
	
	private tk2dBaseSprite sprite;
	private tk2dBaseSprite highLight;
	
	public virtual void Start () {
		sprite = (tk2dBaseSprite) GetComponent(typeof(tk2dBaseSprite));
		// Start needs a child named "Highlight" with a sprite; hide and show change its layer
		// together with the brick's.
		highLight = (tk2dBaseSprite) transform.Find("Highlight").GetComponent(typeof(tk2dBaseSprite));
		color();
	}

	public virtual void Update () {
	}
	
	public virtual void OnCollisionEnter(Collision collision) {
		int soundIndex = Random.Range(0, hitSound.Length);
		AudioClip clip = hitSound[soundIndex];
		AudioSource.PlayClipAtPoint (clip, Camera.mainCamera.transform.position);
		
		// The brick is disabled by changing its layer rather than being destroyed, so show can
		// bring it back.
		hide();
		spawnKonfeti(30);
	}

	public virtual void color () {
		sprite.color = getRandomColor();
	}

	public virtual Color32 getRandomColor () {
		var color = new Color32();
		// The integer overload excludes the upper bound, so the index is 0..6. The % 7 leaves it
		// unchanged, and each value has one case.
		int colorIndex = Random.Range(0, 6+1);
		switch (colorIndex % 7) {
		case 1: color = new Color32(255, 202, 0, 255); break; //gelb
		case 2: color = new Color32(0, 191, 255, 255); break; //blau
		case 3: color = new Color32(255, 55, 59, 255); break; //rot
		case 4: color = new Color32(177, 77, 173, 255); break; //lila
		case 5: color = new Color32(255, 154, 0, 255); break; //orange
		case 6: color = new Color32(163, 217, 0, 255); break; //grün
		case 0: color = new Color32(255, 55, 135, 255); break; //pink
		}
		return color;
	}


	public virtual void hide () {
		isDestoryed = true;
		gameObject.layer = LayerManager.Disabled;
		highLight.gameObject.layer = LayerManager.Disabled;
	}
	public virtual void show () {
		isDestoryed = false;
		gameObject.layer = LayerManager.Obstacles;
		highLight.gameObject.layer = LayerManager.Obstacles;
	}
	
	public virtual void spawnKonfeti (int number) {
		for (int i = 0; i<number; i++) {
			GameObject konfetiObject;
			konfetiObject = Instantiate(Resources.Load("Konfeti")) as GameObject;
			// Confetti pieces are children of the brick, so they stay in the brick's hierarchy.
			konfetiObject.transform.parent = transform;
			konfetiObject.name = "Konfeti" + i;
			konfetiObject.transform.position = this.transform.position;
		
		
			int angle = Random.Range(0,360);
			Konfeti konfeti = (Konfeti) konfetiObject.GetComponent(typeof(Konfeti));
			int distance = Random.Range(konfeti.spawnDistanceMin, konfeti.spawnDistanceMax);
			konfeti.transform.eulerAngles = new Vector3 (konfeti.transform.eulerAngles.x, konfeti.transform.eulerAngles.y, angle);
			// The piece's own right axis after rotation gives a random outward direction. The
			// distance comes from that piece's min/max spawn fields.
			Vector3 offset = konfeti.transform.right * distance;
			Vector3 targetPosition = konfeti.transform.position + offset;
			konfeti.sprite.color = getRandomColor();
			HOTween.To(konfeti.transform, 0.5f, new TweenParms().Prop("position", targetPosition).Ease(EaseType.EaseOutCubic));
		}	
	}
}
