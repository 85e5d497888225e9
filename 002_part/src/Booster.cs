/*
 * Lets the player spend a limited number of boosts on the moving Moonster on the same object. A
 * press away from its sprite and from the buy button arms a boost, a drag or a second touch
 * cancels it, and the release fires a forward impulse. Start gathers the scene objects once and
 * removes the component in tutorial mode, and nothing happens until activate is called. Each boost
 * lowers the Moonster's count, refreshes the counter and, outside replay playback, records a step.
 */
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class Booster : MonoBehaviour
{
    public int boostIntensity;

    private Config config;

    private ReplayManager replayManager;

    private Moonster moonster;

    private PowerupCounter counter;

    private bool isActive;

    private tk2dSprite sprite;

    private RedoBuyButton redoBuyButton;

    private ZoomAndPan zoomAndPan;

    private bool boosting;

    private ReplayRecorder replayRecorder;
    
    public virtual void Start()
    {
        config = (Config) FindObjectOfType(typeof(Config));

        if (config.tutorial)
        {
            Destroy(this);
        }
        else
        {
            replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
            replayRecorder = (ReplayRecorder) GetComponent(typeof(ReplayRecorder));
            zoomAndPan = (ZoomAndPan) FindObjectOfType(typeof(ZoomAndPan));
            moonster = (Moonster) GetComponent(typeof(Moonster));
            sprite = (tk2dSprite) GetComponent(typeof(tk2dSprite));
            counter = (PowerupCounter) FindObjectOfType(typeof(PowerupCounter));
            redoBuyButton = (RedoBuyButton) FindObjectOfType(typeof(RedoBuyButton));
        }
    }

    public virtual void Update()
    {
        // Input is ignored until activate has run, while another player is current, or while a
        // modal popup is open.
        if (!isActive || !moonster.isCurrentPlayer || config.modalPopupActive)
        {
            return;
        }

        if (Input.GetButton("Fire1") && ((replayManager != null && !replayManager.isPlaying) || config.tutorial))
        {
            if (Input.GetMouseButtonDown(0) && !sprite.IsTouching() && moonster.moving && !redoBuyButton.isTouching &&
                moonster.remainingBoosts > 0)
            {
                boosting = true;
            }

            if (zoomAndPan.dragging || Input.touchCount > 1)
            {
                boosting = false;
            }
        }

        // Firing on release rather than on press lets a pan that starts after the press cancel the
        // boost first.
        if (Input.GetMouseButtonUp(0) && boosting && !zoomAndPan.dragging)
        {
            boost(null);
            boosting = false;
        }
    }


    public virtual void activate()
    {
        isActive = true;
        counter.show();
    }

    public virtual void boost(object force)
    {
        Vector3 forceToAdd = new Vector3();

        // The count is checked only in Update's press test, so a direct call spends a boost
        // whatever the count.
        moonster.remainingBoosts = moonster.remainingBoosts - 1;
        AnalyticsWrapper.sendEvent("<levelPrefix>:powerupUtilised:booster");
        counter.updateCounter();
        Vector3 forceForward = transform.rotation*Vector3.right;

        // With no force given, the impulse is boostIntensity along the object's local right axis;
        // for example, an unrotated object with intensity 10 gets (10, 0, 0).
        if (force == null)
            forceToAdd = forceForward*boostIntensity;
        else forceToAdd = (Vector3) force;

        rigidbody.AddForce(forceToAdd, ForceMode.Impulse);


        // Skipped during playback, so replayed boosts are not recorded a second time.
        if (replayRecorder && !replayManager.isPlaying)
            replayRecorder.createStep(ReplayEventTypes.boost, forceToAdd);
    }

    public virtual void Main()
    {
    }
}
