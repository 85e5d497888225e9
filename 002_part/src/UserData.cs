/*
 * Holds one player's id, names and avatar readiness. Setting the id asks the FacebookConnector for
 * the first and last names asynchronously and builds an avatar. Placeholder ids only mark the
 * texture as loaded, while other ids download a 160x160 profile picture. The picture is cut into a
 * circle with transparent corners and turned into a tk2d sprite on this object.
 */
using UnityEngine;
using System.Collections;

public class UserData : MonoBehaviour {

	public string fbUserId;
	public string firstName = null;
	public string lastName = null;
	public bool textureLoaded = false;
	
	private FacebookConnector fbConnector;
	
	public void Start () {
		
	}
	
	public void Update () {
		
	}
	
	public void setFbUserId(string value) {
		fbUserId = value;
		if(fbConnector == null)
			fbConnector = FindObjectOfType(typeof(FacebookConnector)) as FacebookConnector;
		
		// Names arrive later through the callback, so firstName and lastName stay null until it
		// runs.
		StartCoroutine(fbConnector.getUserName(fbUserId, delegate(SimpleJSON.JSONNode user) {
			this.firstName = user["first_name"];
			this.lastName = user["last_name"];
		}));
		
		createUserSprite();
	} 
	
	public void createUserSprite() {
		// Ids starting with guest_ and these fixed ids get no download.
		if(fbUserId.StartsWith("guest_") || fbUserId == "loggedInPlayer" || fbUserId == "rival" || fbUserId == "Player1" || fbUserId == "Player2")
			createGenericUserSprite();
		else
			StartCoroutine(createFBUserSprite());
	}
	
	public void createGenericUserSprite() {
		textureLoaded = true;
	}
	
	public IEnumerator createFBUserSprite() {
		int width = 160;
		int height = 160;
		
		string url = "https://graph.facebook.com/" + fbUserId + "/picture?width=" + width + "&height=" + height;
		
		WWW www = new WWW(url);
		
		if(fbUserId == string.Empty)
		{
			UnityEngine.Debug.LogError("UserData.createSprite: empty fbUserId");
			yield break;
		}
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
			UnityEngine.Debug.LogError("Error getting image for user " + fbUserId + ": " + www.error);
			yield break;
		}
		
		Texture2D textureFromWeb = new Texture2D(0, 0);
		www.LoadImageIntoTexture(textureFromWeb);
		
		Debug.Log("Facebook supplied a " + textureFromWeb.width + "x" + textureFromWeb.height + " image for user " + fbUserId );
		
		Texture2D textureWithAlpha = new Texture2D(width, height, TextureFormat.ARGB32, false);
		// Circle mask: pixels farther than width/2 (80) from the center (80,80) turn transparent,
		// e.g. (0,0) is about 113 away and cleared.
		Vector2 textureCenter = new Vector2(width, height) / 2;
		float fromWebY;
		float fromWebX;
		
		for(var y=0; y<height; y++)
		{
			// Normalized coordinates make the bilinear sampling scale the web image to 160x160,
			// whatever size it arrived in.
			fromWebY = (float)y / height;
			for(var x=0; x<width; x++)
			{
				fromWebX = (float)x / width;
				
				if( Vector2.Distance(new Vector2(x, y), textureCenter) > width/2 )
					textureWithAlpha.SetPixel(x, y, Color.clear);
				else
					textureWithAlpha.SetPixel(x, y, textureFromWeb.GetPixelBilinear(fromWebX, fromWebY));
			}
		}
		textureWithAlpha.Apply();
		// Only the masked copy is kept, named after the id.
		Destroy(textureFromWeb);
		textureWithAlpha.name = fbUserId;
		tk2dSpriteFromTexture spriteMaker = (tk2dSpriteFromTexture)gameObject.AddComponent(typeof(tk2dSpriteFromTexture));
		spriteMaker.Create (tk2dSpriteCollectionSize.ForTk2dCamera(), textureWithAlpha, tk2dBaseSprite.Anchor.MiddleCenter);
		
		// On a download error the method exits earlier, so textureLoaded stays false.
		textureLoaded = true;
	}
}
