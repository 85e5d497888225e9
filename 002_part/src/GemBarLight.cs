/*
 * Switches this object's tk2d sprite to "lightOn" when a collider named GemFillerFront enters its
 * trigger, and to "lightOff" for any other collider.
 */
using UnityEngine;

[System.Serializable]
public class GemBarLight : MonoBehaviour {

    private tk2dBaseSprite sprite;


    public void Start(){
        sprite = (tk2dBaseSprite) GetComponent ( typeof ( tk2dBaseSprite ) );
    }


    public void Update(){
    }


    public void OnTriggerEnter(Collider collider){
      if ( collider.name == "GemFillerFront" ) {
        sprite.SetSprite ("lightOn");
      }else{
        sprite.SetSprite ("lightOff");
      }
    }

    
}
