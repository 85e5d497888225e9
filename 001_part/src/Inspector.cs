/*
 * Draws an on-screen editor for the target Config's public fields using immediate-mode GUI, one
 * row per float, int or bool field, each with a toggle or a text box. Field names choose the page:
 * isPowerups shows only "powerup_" fields, isCameraModes only "camera_" fields, and with both off
 * the remaining fields are shown. Changes are written straight into the Config while the game
 * runs.
 */
using UnityEngine;
using System.Reflection;
using System;

public class Inspector : MonoBehaviour 
{
	public bool isEnabled;
	public bool isPowerups;
	public bool isCameraModes;	
	public Config target;

	public int fontSize = 30;
	FieldInfo[] fields;

	void Start(){
		Type t = typeof(Config);
		// Cached once, and covers Config's public fields only, so properties such as winThreshold
		// never appear.
		fields = t.GetFields ();
	}
	void OnGUI()
	{
		if (isEnabled){
			
			GUI.skin.label.fontSize = fontSize;
			GUI.skin.textField.fontSize = fontSize;
			
			foreach(var fi in fields){ 
				// The powerup check runs for every field, while the camera check below runs only
				// for the three editable types, which are the only ones drawn.
				if (!isPowerups && isPowerup(fi.Name)) continue;
				if (isPowerups && !isPowerup(fi.Name)) continue;
				if (fi.FieldType == typeof(System.Single) || fi.FieldType == typeof(System.Int32) || fi.FieldType == typeof(System.Boolean)) {
					if (!isCameraModes && isCamera(fi.Name)) continue;
					if (isCameraModes && !isCamera(fi.Name)) continue;
					GUILayout.BeginHorizontal("box");
					GUILayout.Label (fi.Name, GUILayout.Width (Screen.width - 200));
					if (fi.FieldType == typeof(System.Boolean)){
						// The toggle's result is written back every frame, whether or not it
						// changed.
						bool val = GUILayout.Toggle((bool)fi.GetValue(target), string.Empty, GUILayout.Width(100));
						fi.SetValue(target, val);
					}
					else{
						// Each field is written back every frame. Floats are parsed with the
						// invariant culture, so "0.5" is read the same under any locale. Text that
						// is not a number yet ("" or "-") leaves the value as it was.
						string fieldText = GUILayout.TextField (Convert.ToString (fi.GetValue (target), System.Globalization.CultureInfo.InvariantCulture), GUILayout.Width (100));
						float f;
						int i;
						if (fi.FieldType == typeof(System.Single) && float.TryParse (fieldText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out f))
							fi.SetValue (target, f);
						else if (fi.FieldType == typeof(System.Int32) && int.TryParse (fieldText, out i))
							fi.SetValue (target, i);
					}
					GUILayout.EndHorizontal();
				}
			}
		}
	}
	
	bool isPowerup(string name){
		string powerUpTag = "powerup_";
		if (name.StartsWith(powerUpTag))
			return true;
		return false;
	}
	
	bool isCamera(string name){
		string cameraTag = "camera_";
		if (name.StartsWith(cameraTag))
			return true;
		return false;
	}
}
