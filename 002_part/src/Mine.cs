/*
 * Mines are placed on the playground, armed or disarmed, and hit an opposing moonster when it
 * touches one. When a mine starts, it looks up its owner's moonster for colour and shows itself
 * armed (blinking lights) or disarmed, depending on whether its owner is the player whose turn it
 * is. On a hit, it clamps the loss to the moonster's gem count, boosts the moonster unless it is
 * shielded, scatters the lost gems and reports the change. After that it destroys itself. All
 * mines share one static holder object under the playground, and global events can clear every
 * mine or enlarge the armed ones while an overlay shows.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// A mine's behaviour is set by the owner number and tuning fields, which config overrides may
/// replace when a level loads.
/// </summary>
public class Mine : MonoBehaviour
{
    //Owner of the mine
    public int ownerNumber;

    //Zap/shield slow down percent
    public float slowDownPercent;

    //a static reference to the mines holder so all mines can be stored underneat it
    [NonSerialized]
    public static GameObject minesHolder;

    /// <summary>
    /// Most gems one hit takes from a moonster; fewer are taken when the moonster holds fewer.
    /// </summary>
    public int gemDamage;

    /// <summary>
    /// Speed added along the moonster's current direction of travel on an unshielded hit.
    /// </summary>
    public float boostIntensity;

    public AudioClip mineExplodeSound;

    private tk2dSprite background;
    private tk2dSprite foreground;
    private tk2dSprite lights;

    private Color color;

    /// <summary>
    /// True while the blink coroutine should keep looping; the overlay handlers also read it to
    /// decide whether to resize the mine.
    /// </summary>
    private bool isLightAnimating;

    private Config config;

    private ReplayManager replayManager;
    private TurnLogic turnLogic;


    public virtual void Awake()
    {
        // These subscriptions tie the mine to global events: one clears every mine, and two show
        // or hide the powerup overlay.
        EventManager.subscribe("clearAllMines", clear, this);
        EventManager.subscribe("showOverlay", onShowOverlay, this);
        EventManager.subscribe("powerupSelectedDone", onHideOverlay, this);

        background =(tk2dSprite)GetComponent(typeof(tk2dSprite));
        // The mine's prefab must have child objects named Foreground and Lights, each with a
        // tk2dSprite, beside the root sprite.
        foreground = (tk2dSprite)background.transform.Find("Foreground").GetComponent(typeof(tk2dSprite));
        lights = (tk2dSprite)background.transform.Find("Lights").GetComponent(typeof(tk2dSprite));
    }

    public virtual void Start()
    {
        setup();
    }

    public virtual void OnLevelWasLoaded()
    {
        // References are fetched here and again from setup, since Start may run before any
        // level-load callback has set them.
        replayManager = ReplayManager.instance;
        config = replayManager.config;
        turnLogic = replayManager.turnLogic;

        if(config)
            config.applyOverrides(this);
    }

    public virtual void updateParent()

    {

        //if the mines holder game object doesnt exist, create it

        if (minesHolder == null)

        {
            // The holder is created lazily by the first mine that needs it, and every later mine
            // reuses it through the static field.
            minesHolder = new GameObject();
            minesHolder.name = "Mines";

            Transform playgroundTransform = GameObject.Find("Playground").transform;

            minesHolder.transform.parent = playgroundTransform;
            minesHolder.transform.localEulerAngles = new Vector3(
                minesHolder.transform.localEulerAngles.x,
                minesHolder.transform.localEulerAngles.y,
                0
                );
            // Negating the playground's local position offsets the holder so that, under the
            // playground, that local offset is cancelled out.
            minesHolder.transform.localPosition = playgroundTransform.localPosition * -1;
        }

        //put the mine under the mines holder object
        transform.parent = minesHolder.transform;
    }
                
    //Handles a collision with something
    public virtual IEnumerator OnCollisionEnter(Collision collision)
    {
        //try to grab a moonster object from any collided with object

        Moonster moonster =
        (Moonster)collision.collider.GetComponent(typeof(Moonster));

        // Stays 0 unless the hit qualifies below, so no gems move on other collisions.
        int damage = 0;

        //if a moonster was collided with and this relates to another players
        //moonster then show the hit effect and update the quantities.

        if (collision.collider.name == "Moonster"
        && moonster
        && moonster.playerNumber != ownerNumber
        && moonster.isCurrentPlayer)
        {
            // Clamps the loss to what the moonster holds: with quantity 3 and gemDamage 10, damage
            // is 3; with quantity 25, damage is 10.
            if (moonster.quantity < gemDamage)
                damage = moonster.quantity;
            else
                damage = gemDamage;

            Debug.Log("damage = " + damage);

            // A shielded moonster gets no boost and loses no gems, but the sound, bump animation
            // and removal below still happen.
            if (!moonster.shield)
            {
                // Adding the normalized velocity times boostIntensity keeps the direction and
                // raises the speed by exactly boostIntensity units.
                moonster.rigidbody.velocity =
                    moonster.rigidbody.velocity +
                    moonster.rigidbody.velocity.normalized * boostIntensity;


                if (damage > 0)
                {

                    Debug.Log("Mine, lose score = " + gemDamage);
                        // The gems are scattered before damage is negated, so spawnGems receives
                        // the positive count.
                        spawnGems(transform.position, damage);
                        damage *= -1;
                        // The negative amount marks this as a loss for listeners of
                        // onGemCollection, and the same value is then applied to the moonster.
                        EventManager.trigger("onGemCollection", new UnityScript.Lang.Array(new object[] { damage, true, false }));
                    

                    moonster.updateQuantity(damage);
                }
            }

            //Play the explode sound effect.
            AudioSource.PlayClipAtPoint(mineExplodeSound,
                Camera.mainCamera.transform.position);

            //Plays the bump animation and destroys the 'Mine' object
            moonster.playMoonsterAnimation("bump");

            // The short wait lets the sound and bump animation start before the mine object is
            // removed; the collider is off meanwhile, so a second touch does not hit again.
            collider.enabled = false;
            yield return new WaitForSeconds(0.1f);
            Destroy(gameObject);

        }

    }

    //Destroys the mine on diffuse call (via diffuser powerup)
    public virtual void diffuse()
    {
        // The diffuser removes the mine outright, with no sound, gems or event.
        Destroy(gameObject);

    }

    /// <summary>
    /// Spawns one gem of value 10 for each started block of 10: for number 25 the loop runs at 25,
    /// 15 and 5, giving three gems. Each gem starts at position, is turned to a random z angle and
    /// tweens over one second along its rotated right vector by a random distance.
    /// </summary>
    public static void spawnGems(Vector3 position, int number)
{
        //spawn gem
    while (number > 0)
    {
        number -= 10;

        Gem gem = Gem.spawnGem(10);

        gem.transform.position = position;

        int angleRandom = UnityEngine.Random.Range(0, 360);
        int distanceRandom = UnityEngine.Random.Range(gem.spawnDistanceMin, gem.spawnDistanceMax);

        gem.transform.eulerAngles = new Vector3(
                gem.transform.eulerAngles.x,
                gem.transform.eulerAngles.y,
                angleRandom
            );

        Vector3 scatterOffset = gem.transform.right * distanceRandom;

        Vector3 finalPosition = gem.transform.position + scatterOffset;

        Holoville.HOTween.HOTween.To(gem.transform, 1,
            new Holoville.HOTween.TweenParms().Prop("position", finalPosition)
            .Ease(Holoville.HOTween.EaseType.EaseOutCubic));

    }



}

    /// <summary>
    /// Needs ownerNumber set beforehand; dropMine and addAIMines both set it right after
    /// instantiating, before Start runs.
    /// </summary>
    public virtual void setup()
    {
        Moonster moonster = null;
        // If this mine appears before a level-load callback has set the references, they are
        // fetched now.
        if(!replayManager)
            OnLevelWasLoaded();
        

        moonster = replayManager.getMoonsterByPlayerNumber(ownerNumber);

        color = moonster.appearance.primaryBodyColor;
        background.color = color;

        // A fixed local z of -0.1 places the mine just in front of the playground plane.
        transform.localPosition = new Vector3(
            gameObject.transform.localPosition.x,
            gameObject.transform.localPosition.y,
            -0.1f);

        
        // logically, mines placed by us need to disabled, mines placed by our enemy need to be enabled
        if (ownerNumber == turnLogic.currentPlayerNumber)
        {
            // Mines belonging to the player whose turn it is are shown disarmed; all others are
            // armed and blink.
            setUnarmed();
        }
        else
        {
            setArmed();
        }
    }

    public virtual void clear()
    {
        
        Destroy(gameObject);
    }

    public virtual void setArmed()
    {
        background.SetSprite("mine_enabled_body");
        foreground.SetSprite("mine_enabled_body_highlight");
        // Starts the blink coroutine; stopping it needs stopLightsAnimationLoop, which clears the
        // flag the loop checks.
        StartCoroutine(startLightsAnimationLoop());
    }

    public virtual void setUnarmed()
    {
        background.SetSprite("mine_disable_back");
        foreground.SetSprite("mine_disable_front");

        stopLightsAnimationLoop();
    }

    public virtual IEnumerator startLightsAnimationLoop()
    {
        isLightAnimating = true;
        // One blink cycle lasts 0.9 seconds: lit for 0.5, unlit white for 0.15, unlit black for
        // 0.25.
        lights.gameObject.renderer.enabled = true;
        while (isLightAnimating)
        {
            lights.SetSprite("mine_enabled_lights_on");
            lights.color = Color.white;
            yield return new WaitForSeconds(0.5f);

            lights.SetSprite("mine_enabled_lights_off");
            lights.color = Color.white;
            yield return new WaitForSeconds(0.15f);
            lights.color = Color.black;
            yield return new WaitForSeconds(0.25f);
        }
    }

    public virtual void stopLightsAnimationLoop()
    {
        // The loop sees the cleared flag only after its current wait ends, but hiding the renderer
        // makes the lights disappear at once.
        isLightAnimating = false;
        lights.gameObject.renderer.enabled = false;
    }

    /// <summary>
    /// Only armed mines react: each sprite grows by 0.2 on x and y, and the mine moves 1 unit
    /// toward the camera in z.
    /// </summary>
    public virtual void onShowOverlay()
    {
        if (isLightAnimating)
        {
            background.scale = new Vector3(background.scale.x + 0.2f, background.scale.y, background.scale.z);
            background.scale = new Vector3(background.scale.x, background.scale.y + 0.2f, background.scale.z);

            foreground.scale = new Vector3(foreground.scale.x + 0.2f, foreground.scale.y, foreground.scale.z);
            foreground.scale = new Vector3(foreground.scale.x, foreground.scale.y + 0.2f, foreground.scale.z);

            lights.scale = new Vector3(lights.scale.x + 0.2f, lights.scale.y, lights.scale.z);
            lights.scale = new Vector3(lights.scale.x, lights.scale.y + 0.2f, lights.scale.z);

            transform.localPosition =
                new Vector3(
                    transform.localPosition.x,
                    transform.localPosition.y,
                    transform.localPosition.z - 1);
        }
    }

    /// <summary>
    /// Undoes onShowOverlay's change by shrinking each sprite 0.2 and moving back 1 in z, again
    /// only while the lights are animating.
    /// </summary>
    public virtual void onHideOverlay()
    {
        if (isLightAnimating)
        {
            background.scale = new Vector3(background.scale.x - 0.2f, background.scale.y, background.scale.z);
            background.scale = new Vector3(background.scale.x, background.scale.y - 0.2f, background.scale.z);

            foreground.scale = new Vector3(foreground.scale.x - 0.2f, foreground.scale.y, foreground.scale.z);
            foreground.scale = new Vector3(foreground.scale.x, foreground.scale.y - 0.2f, foreground.scale.z);

            lights.scale = new Vector3(lights.scale.x - 0.2f, lights.scale.y, lights.scale.z);
            lights.scale = new Vector3(lights.scale.x, lights.scale.y - 0.2f, lights.scale.z);

            transform.localPosition =
                new Vector3(
                    transform.localPosition.x,
                    transform.localPosition.y,
                    transform.localPosition.z + 1);
        }
    }

}
