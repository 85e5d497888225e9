/*
 * Holds a creature's colors and texture name and applies them to its tk2d body, texture, face and
 * tail sprites. Awake caches the child sprites and the original body size. load restores the
 * settings from JSON, switching to an egg look when textureName is "egg", and toJSON writes them
 * back. Other methods switch temporary looks: a black shock tint, a ghost form that blinkIn
 * undoes, face states and a one-step size change. When predefined is set, colors, texture and egg
 * state are left alone.
 */
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class MoonsterAppearance : MonoBehaviour {

    public Color32 primaryBodyColor;
    public Color32 secondaryBodyColor;
    public Color32 primaryTextureColor;
    public Color32 secondaryTextureColor;
    public string textureName;
    public bool predefined = false; //they'll have no texture and will use generic colors

    public Color32 ghostColor;
    public Vector2 ghostBodyScale;

    public tk2dBaseSprite body;
    public tk2dBaseSprite tailSprite;

    private Config config;
    private tk2dBaseSprite texture;
    private tk2dBaseSprite shadow;
    private tk2dBaseSprite face;
    private Vector2 originalBodyScale;

    private bool isScaled;


    /// <summary>
    /// Child sprites are looked up only when a Texture child exists. Without one, texture, face and
    /// shadow stay unset, tailSprite keeps any Inspector value, and no colors are applied.
    /// </summary>
    public void Awake () {
      Transform tailTransform = transform.Find ("Tail");

      config =  (Config) FindObjectOfType(typeof(Config));
      body = (tk2dBaseSprite) GetComponent ( typeof ( tk2dBaseSprite ) );

      if (transform.Find ("Texture")) {
        texture = (tk2dBaseSprite) transform.Find ("Texture").GetComponent ( typeof ( tk2dBaseSprite ) );
        face = (tk2dBaseSprite) transform.Find ("Face").GetComponent ( typeof ( tk2dBaseSprite ) );
        if (tailTransform) tailSprite = (tk2dBaseSprite) tailTransform.GetComponent ( typeof ( tk2dBaseSprite ) );
        
        Transform shadowTransform = transform.Find ("Shadow");
        if (shadowTransform) shadow = (tk2dBaseSprite) shadowTransform.GetComponent ( typeof ( tk2dBaseSprite ) );
        
        updateColors();
      }
      
      // This size is saved for blinkIn, which uses it to undo blinkOut's ghost size.
      originalBodyScale = body.visibleSize;
    }


    public void Update () {
    }

    public void updateFace(MoonsterFaceStates faceState) {
      // The face sprite's name must match the enum member's name exactly.
      face.SetSprite (faceState.ToString());
    }



    /// <summary>
    /// Only the primary body and texture colors are applied; this class just carries the secondary
    /// colors through load and toJSON.
    /// </summary>
    public void updateColors () {

      if (!predefined) {
        body.color = primaryBodyColor;
        texture.color = primaryTextureColor;
      }
      
    }    


    public void updateTexture () {
      if (!predefined) texture.SetSprite (textureName);
    }


    /// <summary>
    /// The egg look is a white egg sprite with texture and face hidden. unsetEgg brings back the
    /// normal sprite and renderers, and load reapplies the colors afterwards.
    /// </summary>
    public void setAsEgg () {
      if (!predefined) {
        body.SetSprite ("egg");
        body.color = Color.white;

        texture.renderer.enabled = false;
        face.renderer.enabled = false;
      }
    }


    public void unsetEgg () {
      // This does nothing when there is no body sprite.
      if (!predefined && body) {
        body.SetSprite ("body_normal");

        texture.renderer.enabled = true;
        face.renderer.enabled = true;
      }
    }


    /// <summary>
    /// Only the four colors and the texture name are written, not predefined or the ghost settings,
    /// so load restores just these five.
    /// </summary>
    public JSONClass toJSON () {
      JSONClass json = new JSONClass();
      json["primaryBodyColor"] = new JSONData(primaryBodyColor);
      json["secondaryBodyColor"] = new JSONData(secondaryBodyColor);
      json["primaryTextureColor"] = new JSONData(primaryTextureColor);
      json["secondaryTextureColor"] = new JSONData(secondaryTextureColor);
      json["textureName"] = new JSONData(textureName);
      return json;
    }

    public string stringify () {
      return this.toJSON().ToString();
    }


    public void load (JSONNode json) {
      primaryBodyColor = json["primaryBodyColor"].AsColor32;
      secondaryBodyColor = json["secondaryBodyColor"].AsColor32;
      primaryTextureColor = json["primaryTextureColor"].AsColor32;
      secondaryTextureColor = json["secondaryTextureColor"].AsColor32;
      textureName = json["textureName"];

      // An "egg" textureName gives the egg look and skips recoloring. Any other name restores the
      // normal body and then reapplies the colors and the named texture.
      if ( textureName == "egg" ) {
        setAsEgg ();
      }else{
        unsetEgg ();
        updateColors ();
        updateTexture ();
      }

    }


    /// <summary>
    /// The black tint stays until colors are reapplied, for example by updateColors or load;
    /// blinkIn restores only the body color.
    /// </summary>
    public void onShock () {
      body.color = Color.black;
      texture.color = Color.black;
    }


    public void blinkOut () {
      body.SetSprite ("ghostBody");
      body.color = ghostColor;
      body.visibleSize = ghostBodyScale;
      // Only alpha changes, so the texture's tint comes back unchanged when blinkIn sets alpha to
      // 1.
      texture.color = new Color ( texture.color.r, texture.color.g, texture.color.b, 0 );
      tailSprite.SetSprite ("ghostTail");
      tailSprite.color = ghostColor;
    }


    /// <summary>
    /// The body size returns to originalBodyScale. scaleUp and scaleDown keep that value in step,
    /// so blinking while scaled keeps the scaled size.
    /// </summary>
    public void blinkIn () {
      body.SetSprite ("body_normal");
      body.color = primaryBodyColor;
      body.visibleSize = originalBodyScale;
      texture.color = new Color ( texture.color.r, texture.color.g, texture.color.b, 1 );
      tailSprite.SetSprite ("moonster_tail");
      tailSprite.color = primaryBodyColor;
    }


    /// <summary>
    /// isScaled turns repeat calls into no-ops until scaleDown runs. With factor 2, a 100x100 body
    /// becomes 200x200 and originalBodyScale doubles too. scaleDown needs the same factor to get
    /// back the exact size. Tail and shadow are not resized.
    /// </summary>
    public void scaleUp(int factor) {
      if (!isScaled) {
        isScaled = true;
        originalBodyScale = originalBodyScale * factor;
        body.visibleSize = body.visibleSize * factor;
        texture.visibleSize = texture.visibleSize * factor;
        face.visibleSize = face.visibleSize * factor;
      }
    }


    public void scaleDown(int factor) {
      if (isScaled) {
        isScaled = false;
        originalBodyScale = originalBodyScale / factor;
        body.visibleSize = body.visibleSize / factor;
        texture.visibleSize = texture.visibleSize / factor;
        face.visibleSize = face.visibleSize / factor;
      }
    }

    
}
