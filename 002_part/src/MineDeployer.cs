/*
 * A moonster lays its own mines as it moves, and lays a final batch once its turn winds down. Each
 * frame of the owner's turn, Update measures the distance travelled and drops mines once a
 * threshold is passed. Inside a working depot the threshold is shorter and each drop is a whole
 * payload. When the player has no pulls left and the moonster has nearly stopped, it drops a fixed
 * number of timed payloads instead. Depots report themselves through nearbyDepot, and every drop
 * is recorded for replays unless a replay is playing.
 */
using UnityEngine;

public class MineDeployer : MonoBehaviour
{    
    //The number of mines dropped per 'payload'
    public int numberOfMinesInPayload;

    public AudioClip dropMineSound;

    /// <summary>
    /// Set and cleared by MineDepot trigger callbacks while this moonster is inside a depot's
    /// collider.
    /// </summary>
    public MineDepot nearbyDepot;

    public float endOfTurnVelocityThreshold;

    public float normalDistanceBetweenDeploys;
    public float inDepotDistanceBetweenDeploys;

    public int numOfDeploysAtEndOfTurn;
    public int numOfDeploysPerDepot;

    public float minTimeBetweenEndOfMovesDeploys;

    public bool isActive;

    private Config config;

    private ReplayManager replayManager;
    private Moonster moonster;
    private tk2dSprite sprite;
    private RedoBuyButton redoButton;
    private ReplayRecorder replayRecorder;
    private ZoomAndPan zoomAndPan;

    private bool deploying;

    private float distanceSinceLastDeploy = 0;

    /// <summary>
    /// Starts large so the first end-of-turn drop is not held back by
    /// minTimeBetweenEndOfMovesDeploys.
    /// </summary>
    private float timeSinceLastDeploy = 1000;

    private Vector3 previousPosition;

    /// <summary>
    /// Counts end-of-turn drops; it goes back to 0 on any frame that is not in the end-of-turn
    /// state.
    /// </summary>
    private int endOfTurnDeploysSoFar;

    public virtual void Start()
    {
        previousPosition = transform.localPosition;
        config = (Config)FindObjectOfType(typeof(Config));

        if (config.tutorial)
        {
            // In tutorials the component removes itself, so no mines are ever laid.
            Destroy(this);
        }
        else
        {
            config.applyOverrides(this);

            replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
            replayRecorder = (ReplayRecorder)GetComponent(typeof(ReplayRecorder));
            zoomAndPan = (ZoomAndPan)FindObjectOfType(typeof(ZoomAndPan));
            redoButton = (RedoBuyButton)FindObjectOfType(typeof(RedoBuyButton));

            sprite = (tk2dSprite)GetComponent(typeof(tk2dSprite));
            moonster = (Moonster)GetComponent(typeof(Moonster));

            moonster.gameObject.layer = LayerManager.Player[moonster.playerNumber];

            EventManager.subscribe("showCoachSign", showDepotAnnotation, this);
        }


    }

    /// <summary>
    /// Runs only on the owner's turn with no modal popup open, and chooses between the end-of-turn
    /// batch and distance-based laying.
    /// </summary>
    public virtual void Update()
    {
        timeSinceLastDeploy += Time.deltaTime;


        //if active, deploying and the moonster is the current player
        if (isActive && moonster.isCurrentPlayer && !config.modalPopupActive)
        {
            //if the user has finished moving but the moonster has not yet stopped moving, then start to drop mines after some condition
            if (
                moonster.remainingPulls == 0
                && !moonster.inActionMode
                && moonster.rigidbody.velocity.magnitude < endOfTurnVelocityThreshold
            )
            {

                // Drops a full payload at most numOfDeploysAtEndOfTurn times, spaced at least
                // minTimeBetweenEndOfMovesDeploys seconds apart.
                if (endOfTurnDeploysSoFar < numOfDeploysAtEndOfTurn
                    && !(timeSinceLastDeploy < minTimeBetweenEndOfMovesDeploys)
                   )
                {
                    dropMine(numberOfMinesInPayload);
                    endOfTurnDeploysSoFar++;
                    timeSinceLastDeploy = 0;
                }

                // Returning skips distance tracking, so previousPosition is not updated while in
                // the end-of-turn state.
                return;
            }

            endOfTurnDeploysSoFar = 0;

            float distanceBetweenDeploys = normalDistanceBetweenDeploys;
            int numOfMinesAtDeploy = 1;

            //if the moonster is within the radius of a depot, and the depot has some deploys left, let it drop rapidly
            if (nearbyDepot && nearbyDepot.isEnabled && !nearbyDepot.isFull)
            {
                distanceBetweenDeploys = inDepotDistanceBetweenDeploys;
                numOfMinesAtDeploy = numberOfMinesInPayload;
            }

            Vector3 currentPosition = transform.localPosition;
            // Vector2.Distance ignores z, so only movement across the playground counts.
            distanceSinceLastDeploy += Vector2.Distance(currentPosition, previousPosition);
            previousPosition = currentPosition;

            // check if it is time to dispatch a new mine set
            if (distanceSinceLastDeploy > distanceBetweenDeploys)
            {
                distanceSinceLastDeploy = 0;
                timeSinceLastDeploy = 0;

                //drop mines under the moonster
                dropMine(numOfMinesAtDeploy);

                //if there is a nearby depot tell it a mine has been deployed by us
                if (nearbyDepot)
                    nearbyDepot.onDeploy();
            }
        }
    }

    //Deploys the given number of mines at the moonster's position with random rotations
    public virtual void dropMine(int numberOfMines)
	{
        AnalyticsWrapper.sendEvent("<levelPrefix>:powerupUtilised:mine");

	    AudioSource.PlayClipAtPoint(dropMineSound, Camera.mainCamera.transform.position);

        for (int i = 0; i < numberOfMines; i++)
        {

            // Each mine is spawned from the Resources prefab named Mine at the moonster's
            // position. It gets the owner's number and that player's mine layer, then is moved
            // under the shared holder.
            Mine mine = (Mine)(((GameObject)Instantiate(Resources.Load("Mine") as GameObject, transform.position, transform.rotation)).GetComponent(typeof(Mine)));
            mine.ownerNumber = moonster.playerNumber;
            mine.gameObject.layer = LayerManager.Mine[moonster.playerNumber];
            mine.updateParent();

			// The integer Range excludes its upper bound, so the angle is from 0 to 360 degrees
			// inclusive.
			int angleRandom = UnityEngine.Random.Range(0, 361);
				
			mine.transform.localEulerAngles = new Vector3(
                mine.transform.localEulerAngles.x,
				mine.transform.localEulerAngles.y, 
				angleRandom
			);

        }
        // Drops made during replay playback are not recorded again.
        if (replayRecorder && !replayManager.isPlaying)
            replayRecorder.createStep(ReplayEventTypes.dropMine, numberOfMines);
	}

    public virtual void showDepotAnnotation(CoachSignTypes signType)
    {
        if (moonster.isCurrentPlayer && signType == CoachSignTypes.MineDepot)
        {
            MineDepot depot = null;
            float closestDist = Mathf.Infinity;
            float dist;
            // Picks the enabled depot nearest to this moonster in the x-y plane and points the
            // current coach at it.
            foreach (MineDepot d in FindObjectsOfType(typeof(MineDepot)))
            {
                dist = Vector2.Distance(transform.position, d.transform.position);

                if (d.isEnabled)
                {
                    if (dist < closestDist)
                    {
                        depot = d;
                        closestDist = dist;
                    }
                }

            }

            depot.showAnnotation();
            
            CoachManager.getCurrentCoach().setTarget(depot.gameObject);
        }
    }
}
