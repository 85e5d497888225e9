/*
 * Depots are zones where a moonster lays its mines faster. Each turn, randomlyEnable picks
 * disabled depots to switch on, and each one then accepts deploysPerTurn drops. Trigger events
 * tell a MineDeployer which depot it is inside, and every drop it reports through onDeploy uses up
 * one of the depot's drops. Once none are left, the depot turns grey and counts as full.
 * addAIMines fills a depot's spot with mines owned by player 0.
 */
using UnityEngine;
using System.Collections;

public class MineDepot : MonoBehaviour
{
    public int deploysPerTurn;
    public int numOfRemainingDeploys;

    public bool isEnabled;
    public bool isFull;

    public int probabilityToDeployInDepot;

    private tk2dSprite sprite;
    private Color32 originalColor;
    private Annotation annotation;

    /// <summary>
    /// Picks random disabled depots without replacement until the requested count is reached or
    /// none remain: asking for 2 with 5 disabled enables two distinct depots.
    /// </summary>
    public static void randomlyEnable(int depotsToEnable)
    {
        ArrayList disabledDepots = new ArrayList();

        foreach (MineDepot mineDepot in FindObjectsOfType(typeof(MineDepot)))
        {
            if (!mineDepot.isEnabled)
                disabledDepots.Add(mineDepot);
        }

        int numberRoll;

        MineDepot depot;
        while(depotsToEnable > 0 && disabledDepots.Count > 0)
        {
            numberRoll = UnityEngine.Random.Range(0, disabledDepots.Count);
            depot = (MineDepot)disabledDepots[numberRoll];

            if (!depot.isEnabled)
            {
                depot.setIsEnabled(true);
                depotsToEnable--;
            }

            // Each candidate is removed after its roll, whether or not it was enabled, so the loop
            // always ends.
            disabledDepots.RemoveAt(numberRoll);
        }
    }

    public virtual void Awake()
    {
        sprite = (tk2dSprite)GetComponent(typeof(tk2dSprite));
        originalColor = sprite.color;
        
        EventManager.subscribe("hideCoachSign", hideAnnotation, this);
    }

    public virtual void OnLevelWasLoaded()
    {
        Config config = ReplayManager.instance.config;

        if (config)
            config.applyOverrides(this);

    }

    public virtual void setIsEnabled(bool value)
    {
        isEnabled = value;

        if (isEnabled)
        {
            // Enabling puts the depot on layer 0, disabling on layer 9, and enabling refills its
            // drops for the turn.
            gameObject.layer = 0;
            numOfRemainingDeploys = deploysPerTurn;
        }
        else
            gameObject.layer = 9;
    }

    public virtual void showAnnotation()
    {
        // The annotation is created on the first request and reused after that.
        if(!annotation)
            annotation = AnnotationManager.getAnnotation(
            gameObject, gameObject.transform.parent, AnnotationTypes.MineDepot);

        StartCoroutine(annotation.show());
    }

    public virtual void hideAnnotation()
    {
        if (annotation && annotation.isShowing)
            annotation.hide();
    }

    public virtual void onDeploy()
    {
        numOfRemainingDeploys--;
        checkIfFull();
    }

    public virtual void checkIfFull()
    {
        // Full when no drops remain; the count may go below zero, because onDeploy keeps
        // decrementing.
        setIsFull(numOfRemainingDeploys <= 0);
    }

    public virtual void setIsFull(bool value)
    {
        isFull = value;

        if(isFull)
            sprite.color = new Color32(96,96,96,96);
        else
            sprite.color = originalColor;
    }

    public virtual void OnTriggerEnter(Collider other)
    {
        MineDeployer deployer = (MineDeployer)other.GetComponent(typeof(MineDeployer));

        if (deployer)
        {
            deployer.nearbyDepot = this;
        }
    }

    public virtual void OnTriggerExit(Collider other)
    {
        MineDeployer deployer = (MineDeployer)other.GetComponent(typeof(MineDeployer));

        // Clears the reference only if it still points at this depot, so leaving one depot does
        // not erase an overlapping depot the deployer has since entered.
        if (deployer && deployer.nearbyDepot == this)
        {
            deployer.nearbyDepot = null;
        }
    }

    public virtual void addAIMines()
    {
        Mine mine;

        //number of mines per depot, per turn = 3x as many as a depot (because it is per turn)
        for (int i = 0; i < deploysPerTurn * 3; i++)
        {
            /*
             * object instantiation
             */
            mine =
                (Mine)((GameObject)Instantiate(Resources.Load("Mine")
                        as GameObject)).GetComponent(typeof(Mine));

            mine.ownerNumber = 0;
            mine.updateParent();


            /*
             * mine positioning
             */

            // use the same x,y as the depot
            mine.transform.position = new Vector3(transform.localPosition.x
                                                , transform.localPosition.y
                                                , mine.transform.position.z);


            // use a random angle
            int angle = UnityEngine.Random.Range(0, 361);

            mine.transform.localEulerAngles = new Vector3(
                    mine.transform.localEulerAngles.x,
                    mine.transform.localEulerAngles.y,
                    angle
            );

            mine.gameObject.layer = LayerManager.Mine[mine.ownerNumber];
        }
    }

}
