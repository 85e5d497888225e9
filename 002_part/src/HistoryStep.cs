/*
 * Records one replayable game event and moves it to and from JSON. toJSON writes eventName,
 * playerNumber and distanceTraveled every time, but writes other fields only when they differ from
 * their defaults. load reads the same keys back, builds a child State when one was saved, and
 * renames the GameObject. The name starts with the distance, so steps sort by how far they
 * happened. The done flag decides whether the step's GameObject stays active.
 */
using System;
using UnityEngine;
using SimpleJSON;

[Serializable]
public class HistoryStep : MonoBehaviour {
	public string eventName;
	public int playerNumber;
	public float distanceTraveled = 0;
	public Vector3 velocity = Vector3.zero;
	public int angle = 0;
	public Vector3 originalPosition = Vector3.zero;
	public int teleportIdOrigin = 0;
	public int teleportIdDestination = 0;
	public int stealerId = 0;
	public int victimId = 0;
	public int quantity = 0;
	public State appliedState;
	public bool stashing = false;
	public bool done;
	public int numberOfMinesInPayload = 0;
	public Vector3 force = Vector3.zero;
	public PowerupTypes powerupType = PowerupTypes.None;
	public int[] selectedGems = null;

	// Use this for initialization
	public virtual void Start () {
	}

	// Update is called once per frame
	public virtual void Update () {
		// Once the object is deactivated, Unity stops calling Update on it, so clearing done only
		// takes effect if something else reactivates the object.
		if(done) {
			this.gameObject.SetActive(false);
		} else {
			this.gameObject.SetActive(true);
		}
	}

	public virtual void updateObjectName () {
		// Tenths of a unit, zero-padded to seven digits: 12.34 becomes floor(123.4) = 123, giving
		// the name "0000123_" + eventName.
		int distanceInInt = (int) Mathf.Floor(distanceTraveled*10);
		string number = distanceInInt.ToString("D7");
		gameObject.name = number + "_" + eventName;
	}

	public virtual JSONClass toJSON() {
		JSONClass json = new JSONClass();
		json["eventName"] = new JSONData(eventName);
		json["playerNumber"] = new JSONData(playerNumber);
		json["distanceTraveled"] = new JSONData(distanceTraveled);
		if(velocity != Vector3.zero) json["velocity"] = new JSONData(velocity);
		if(angle != 0) json["angle"] = new JSONData(angle);
		if(originalPosition != Vector3.zero) json["originalPosition"] = new JSONData(originalPosition);
		if(teleportIdOrigin != 0) json["teleportIdOrigin"] = new JSONData(teleportIdOrigin);
		if(teleportIdDestination != 0) json["teleportIdDestination"] = new JSONData(teleportIdDestination);
		if(stealerId != 0) json["stealerId"] = new JSONData(stealerId);
		if(victimId != 0) json["victimId"] = new JSONData(victimId);
		if(quantity != 0) json["quantity"] = new JSONData(quantity);
		// The nested State writes its own JSON object, and load rebuilds it from that object.
		if(appliedState != null) json["appliedState"] = appliedState.toJSON();
		if(stashing) json["stashing"] = new JSONData(stashing);
		if(numberOfMinesInPayload != 0) json["numberOfMinesInPayload"] = new JSONData(numberOfMinesInPayload);
		if(force != Vector3.zero) json["force"] = new JSONData(force);
		
		if(selectedGems != null) {
			json["selectedGems"] = new JSONArray();
			for(int i = 0; i < selectedGems.Length; i++) {
				json["selectedGems"].Add(new JSONData(selectedGems[i]));
			}
		}
		
		// The enum is stored by its name, and load turns it back with
		// PowerupManager.getPowerupTypeByName.
		if(powerupType != PowerupTypes.None) json["powerupType"] = new JSONData(powerupType.ToString()); 
		return json;
	}
	
	public virtual string stringify() {
		return toJSON().ToString();
	}
	
	public virtual void load(JSONClass json) {
		// Scalar fields are read whether or not their key is present, but appliedState and
		// selectedGems are replaced only when their key exists, so without it they keep their
		// previous values.
		eventName = json["eventName"];
		playerNumber = json["playerNumber"].AsInt;
		distanceTraveled = json["distanceTraveled"].AsFloat;
		velocity = json["velocity"].AsVector3;
		angle = json["angle"].AsInt;
		originalPosition = json["originalPosition"].AsVector3;
		teleportIdOrigin = json["teleportIdOrigin"].AsInt;
		teleportIdDestination = json["teleportIdDestination"].AsInt;
		stealerId = json["stealerId"].AsInt;
		victimId = json["victimId"].AsInt;
		quantity = json["quantity"].AsInt;
		
		if(json.HasKey("appliedState")) {
			// The rebuilt State is parented under this step, so it follows the step's transform
			// and lifetime in the hierarchy.
			appliedState = State.createState();
			appliedState.transform.parent = transform;
			appliedState.load(json["appliedState"].AsObject);
		}
		
		if(json.HasKey("selectedGems")) {
			JSONArray selectedGemsJson = json["selectedGems"].AsArray;
			selectedGems = new int[selectedGemsJson.Count];
			for (int i = 0; i < selectedGemsJson.Count; i++) {
				selectedGems[i] = selectedGemsJson[i].AsInt;
			}
		}
		
		powerupType = PowerupManager.getPowerupTypeByName(json["powerupType"]);
		stashing = json["stashing"].AsBool;
		numberOfMinesInPayload = json["numberOfMinesInPayload"].AsInt;
		force = json["force"].AsVector3;
		// The name is refreshed last, so it reflects the distanceTraveled just loaded.
		updateObjectName();
	}
	
	public virtual void Main () {}
}
