/*
 * Shows the banner only while its Moonster is the current player, switching the renderer on the
 * showHud and hideHud events.
 */
using UnityEngine;

[System.Serializable]
public class PlayBanner : MonoBehaviour
{

    private Moonster _moonster = default(Moonster);
    
    private tk2dSprite sprite = default(tk2dSprite);
    
    public virtual void Start()
    {
        this.sprite = ((tk2dSprite)(this.GetComponent(typeof(tk2dSprite))));
        // Searches from the parent, so a Moonster on the parent or anywhere below it qualifies.
        this._moonster = ((Moonster)(this.transform.parent.GetComponentInChildren(typeof(Moonster))));
        // Banners for player slots beyond the configured count never subscribe and keep whatever
        // renderer state the scene gave them. The others start hidden until showHud.
        if (this._moonster.playerNumber < ((Config)(UnityEngine.Object.FindObjectOfType(typeof(Config)))).numberOfPlayers)
        {
            EventManager.subscribe("showHud", new Boo.Lang.RuntimeCallable(this, this,  "show"), this);
            EventManager.subscribe("hideHud", new Boo.Lang.RuntimeCallable(this, this,  "hide"), this);
            hide();
        }
    }
    
    public virtual void show()
    {
        if (this._moonster.isCurrentPlayer)
        {
            this.gameObject.renderer.enabled = true;
        }
        else
        {
            this.gameObject.renderer.enabled = false;
        }
    }
    
    public virtual void hide()
    {
        this.gameObject.renderer.enabled = false;
    }
    
    public virtual void Update()
    {
    }
    
    public virtual void Main()
    {
    }
}
