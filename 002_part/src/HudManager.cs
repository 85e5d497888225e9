/*
 * Keeps the HUD's shown and opaque flags and turns changes to them into named EventManager events,
 * which PlayBanner listens for as showHud and hideHud. Start must run before setOpacity, because
 * the semi-transparent alpha is read from the Config it finds.
 */
using UnityEngine;
using Holoville.HOTween;
using UnityScript.Lang;

[System.Serializable]
public class HudManager : MonoBehaviour
{
    public virtual bool hudDisplayed
    {
        get
        {
            return this._hudDisplayed;
        }
    }
    
    public float theftSequenceDurationSeconds = 1;
    
    private Config config = default(Config);
    
    private bool _hudDisplayed = true;
    
    private bool _hudOpaque = true;
    
    public virtual void Start()
    {
        this.config = ((Config)(UnityEngine.Object.FindObjectOfType(typeof(Config))));
    }
    
    /// <summary>
    /// Raises showHud and showScores even when the HUD is already marked shown, unlike
    /// setHudDisplayed.
    /// </summary>
    public virtual void refreshHud()
    {
        EventManager.trigger("showHud");
        EventManager.trigger("showScores");
        this._hudDisplayed = true;
    }
    
    public virtual void setHudDisplayed(bool value)
    {
        // Raises an event only on a real change, so repeated calls with the same value send
        // nothing.
        if (value != this._hudDisplayed)
        {
            this._hudDisplayed = value;
            if (value)
            {
                EventManager.trigger("showHud");
            }
            else
            {
                EventManager.trigger("hideHud");
            }
        }
    }
    
    public virtual void setOpacity(bool value)
    {
        UnityScript.Lang.Array parms = new UnityScript.Lang.Array();
        // The single parameter is the target alpha: 1 when opaque, otherwise the configured
        // semi-transparency value. Nothing is sent if the value is unchanged.
        if (value != this._hudOpaque)
        {
            this._hudOpaque = value;
            if (value)
            {
                parms.Push(1f);
            }
            else
            {
                parms.Push(this.config.hudSemiTransparencyAlpha);
            }
            EventManager.trigger("setHudOpacity", parms);
        }
    }
    
    public virtual void Update()
    {
    }
    
    public virtual void Main()
    {
    }
}
