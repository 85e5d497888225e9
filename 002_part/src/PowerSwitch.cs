/*
 * A floor switch that activates the Thief powerup when the current player's moonster enters its
 * trigger while the switch is enabled. It destroys itself in Start unless "powerup_Thief" is
 * unlocked. onCurrentPlayerSet sets isEnabled from the opponent's quantity and level unlock. When
 * its button or door animation is not playing, Update maps isPressed and isEnabled onto the button
 * sprite, the collider and the doors. Closing the doors on actionModeEnded or opponentHit clears
 * both flags once the door animation completes.
 */
using SimpleJSON;
using Holoville.HOTween;
[System.Serializable]
public class PowerSwitch : UnityEngine.MonoBehaviour
{
    public bool isEnabled;
    public UnityEngine.AudioClip announcerSound;
    private bool isPressed;
    private tk2dBaseSprite buttonSprite;
    private tk2dSpriteAnimator buttonSpriteAnimator;
    private tk2dSpriteAnimator doorsSpriteAnimator;
    private int upSpriteId;
    private int downSpriteId;
    private bool isButtonAnimationPlaying;
    private bool isDoorsAnimationPlaying;
    private Annotation annotation;
    public PowerSwitch()
    {}
    public virtual void Start()
    {
if (ContentManager.isContentItemUnlocked("powerup_Thief"))
{
if (UnityEngine.Application.isPlaying)
{
EventManager.subscribe("showCoachSign", new EventCallback(new System.Action<CoachSignTypes>(showAnnotation)), this);
EventManager.subscribe("hideCoachSign", new EventCallback(new System.Action(hideAnnotation)), this);
}

buttonSprite = ((tk2dBaseSprite)transform.Find("PowerSwitchButton").GetComponent(typeof(tk2dBaseSprite)));
buttonSpriteAnimator = ((tk2dSpriteAnimator)buttonSprite.GetComponent(typeof(tk2dSpriteAnimator)));
doorsSpriteAnimator = ((tk2dSpriteAnimator)transform.Find("PowerSwitchDoors").GetComponent(typeof(tk2dSpriteAnimator)));
upSpriteId = buttonSprite.GetSpriteIdByName("content_powerSwitchIcon");
downSpriteId = buttonSprite.GetSpriteIdByName("powerSwitchOff");
EventManager.subscribe("actionModeEnded", new EventCallback(new System.Action(onActionModeEnded)), this);
EventManager.subscribe("opponentHit", new EventCallback(new System.Action(closeDoors)), this);
EventManager.subscribe("forceFieldUpdated", new EventCallback(new System.Action<bool>(onForceFieldUpdated)), this);
EventManager.subscribe("currentPlayerSet", new EventCallback(new System.Action(onCurrentPlayerSet)), this);
// These callbacks clear the flags that hold Update's sprite and door syncing off while the
// animations play.
buttonSpriteAnimator.AnimationCompleted = (animator, clip) => onButtonPressAnimationComplete();
doorsSpriteAnimator.AnimationCompleted = (animator, clip) => onDoorsAnimationComplete();
}
else
{
UnityEngine.Object.Destroy(gameObject);

}
    }
    public virtual void Update()
    {
if (!isButtonAnimationPlaying)
{
// Shows the down sprite while pressed and the up sprite otherwise, calling SetSprite only when the
// sprite differs.
if (isPressed && (buttonSprite.spriteId != downSpriteId))
{
buttonSprite.SetSprite(downSpriteId);
}
else if (!(isPressed) && (buttonSprite.spriteId != upSpriteId))
{
buttonSprite.SetSprite(upSpriteId);
}

}

if (!isDoorsAnimationPlaying)
{
// An enabled switch hides the doors and turns its collider on; a disabled one shows the doors and
// turns its collider off.
if (isEnabled)
{
doorsSpriteAnimator.gameObject.renderer.enabled = false;
collider.enabled = true;
}
else if (!(isEnabled))
{
doorsSpriteAnimator.gameObject.renderer.enabled = true;
collider.enabled = false;
}

// While no door animation plays, the doors are held on frame 4.
doorsSpriteAnimator.SetFrame(4);
}

    }
    public virtual void OnTriggerEnter(UnityEngine.Collider other)
    {
Moonster player = ((Moonster)(other.GetComponent(typeof(Moonster))));
// Requires an enabled, unpressed switch and a collider that carries the current player's Moonster.
if (isEnabled && !(isPressed) && player && player.isCurrentPlayer)
{
isPressed = true;
player.collectedSomethingThisPull = true;
// Update turns the collider back on while isEnabled holds, so isPressed is what blocks repeat
// presses.
collider.enabled = false;
isButtonAnimationPlaying = true;
buttonSpriteAnimator.Play();
activatePower(player);
}

    }
    public virtual void activatePower(Moonster moonster)
    {
// MoonsterLabel.showPowerupCollectionAnimation answers this event with the force-field
// announcement.
EventManager.trigger("collectiblePowerupActivated", new UnityScript.Lang.Array(new object[] {
PowerupTypes.Thief
}));
UnityEngine.AudioSource.PlayClipAtPoint(announcerSound, UnityEngine.Camera.mainCamera.transform.position);
moonster.activatePowerup(PowerupTypes.Thief);
    }
    public virtual void onActionModeEnded()
    {
closeDoors();
    }
    public virtual void closeDoors()
    {
isDoorsAnimationPlaying = true;
doorsSpriteAnimator.SetFrame(1);
doorsSpriteAnimator.gameObject.renderer.enabled = true;
doorsSpriteAnimator.Play();
    }
    public virtual void onButtonPressAnimationComplete()
    {
isButtonAnimationPlaying = false;
    }
    /// <summary>
    /// After the doors close, the switch stays disabled until the next currentPlayerSet.
    /// </summary>
    public virtual void onDoorsAnimationComplete()
    {
isDoorsAnimationPlaying = false;
isPressed = false;
isEnabled = false;
    }
    public virtual void onForceFieldUpdated(bool isForceFieldOn)
    {
// A force field that is on shows the button up; one that is off shows it pressed.
isPressed = !(isForceFieldOn);
    }
    public virtual void onCurrentPlayerSet()
    {
ReplayManager replayManager = ((ReplayManager)(UnityEngine.Object.FindObjectOfType(typeof(ReplayManager))));
Moonster opponent = replayManager.turnLogic.currentPlayersMoonster.opponent;
int currentLevel = replayManager.getCurrentLevelByPlayerNumber(opponent.playerNumber);
// An opponent with quantity 0 leaves the switch disabled whatever their level.
if (opponent.quantity > 0 && ContentManager.isContentItemUnlockedAtLevel("powerup_ForceField", currentLevel))
{
isEnabled = true;
}
else
{
isEnabled = false;
}

    }
    public virtual void showAnnotation(CoachSignTypes signType)
    {
AnnotationTypes type;
type = default(AnnotationTypes);
if (signType == CoachSignTypes.PowerSwitch)
{
type = AnnotationTypes.PowerSwitch;
}
else
{
return;
}


// The annotation is fetched on the first PowerSwitch sign and reused afterwards; the coach is then
// pointed at this switch.
if (!annotation)
{
annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform.parent, type);
}

StartCoroutine(annotation.show());
CoachManager.getCurrentCoach().setTarget(gameObject);
    }
    public virtual void hideAnnotation()
    {
if ((annotation && annotation.isShowing))
{
annotation.hide();
}
    }
}
