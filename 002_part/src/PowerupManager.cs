/*
 * Keeps the powerups the economy settings allow, with their prices, plus helpers that map between
 * PowerupTypes, names and sprite names. Start finds Config or instantiates it from the "Config"
 * resource, and then populateAllowedPowerups fills the lists, sets isReady and triggers
 * "powerupListsReady". Types and prices share indices, so every price lookup goes through the
 * type's position in allowedPowerupTypes.
 */
using SimpleJSON;
using Holoville.HOTween;
[System.Serializable]
public class PowerupManager : UnityEngine.MonoBehaviour
{
    [System.NonSerialized]
    public static tk2dSpriteCollectionData powerupSpriteCollection;
    public PowerupTypes[] allowedPowerupTypes;
    public bool isReady;
    private int powerupTypesCount;
    private int[] allowedPowerupPrices;
    private Config config;
    private ReplayManager replayManager;
    private TurnLogic turnLogic;
    private int count;
    public PowerupManager()
    {}
    [System.NonSerialized]
    private static PowerupTypes[] powerupTypeArray = (PowerupTypes[])System.Enum.GetValues(typeof(PowerupTypes));
    public virtual void Start()
    {
config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
if (config == null)
{
config = (Config)((UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Config")) as UnityEngine.GameObject).GetComponent(typeof(Config)));
}

populateAllowedPowerups();
replayManager = ((ReplayManager)UnityEngine.Object.FindObjectOfType(typeof(ReplayManager)));
turnLogic = ((TurnLogic)UnityEngine.Object.FindObjectOfType(typeof(TurnLogic)));
powerupTypesCount = powerupTypeArray.Length;
    }
    public virtual void Update()
    {
    }
    public virtual void populateAllowedPowerups()
    {
int index = 0;
string name = null;
// Names and prices are parallel JSON arrays: names ["Booster","Magnet"] with prices [10,20] make
// Magnet cost 20. An unrecognised name becomes PowerupTypes.None.
JSONArray powerupNames = config.economySettings["allowedPowerupTypesByName"].AsArray;
allowedPowerupPrices = (new int[powerupNames.Count]);
allowedPowerupTypes = (new PowerupTypes[powerupNames.Count]);
foreach (JSONNode powerupName in powerupNames)
{
name = powerupName.Value;
allowedPowerupPrices[index] = ((int)(config.economySettings["allowedPowerupPrices"][index].AsInt));
allowedPowerupTypes[index] = getPowerupTypeByName(name);
index++;
}
isReady = true;
EventManager.trigger("powerupListsReady");
    }
    /// <summary>
    /// Randomize is never returned; drawing it triggers another draw.
    /// </summary>
    public virtual PowerupTypes randomizePowerup()
    {
int  randomIndex   = UnityEngine.Random.Range(0, allowedPowerupTypes.Length);
PowerupTypes randomPowerup = allowedPowerupTypes[randomIndex];
if (randomPowerup == PowerupTypes.Randomize)
{
randomPowerup = randomizePowerup();
}

return randomPowerup;
    }
    public virtual bool isAllowed(PowerupTypes powerupToTest)
    {
return (System.Array.IndexOf(allowedPowerupTypes, powerupToTest) != -1);
    }
    public virtual int getPowerupPrice(PowerupTypes powerupToPrice)
    {
int price;
if (isAllowed(powerupToPrice))
{
price = ((int)(allowedPowerupPrices[System.Array.IndexOf(allowedPowerupTypes, powerupToPrice)]));
}
else
{
// A powerup that is not allowed logs an error and costs 0.
UnityEngine.Debug.LogError("Trying to get price for a powerup that is not allowed");
price = ((int)(0));
}

return price;
    }
    /// <summary>
    /// Matches enum names exactly and case-sensitively. A null or empty name returns None without
    /// logging.
    /// </summary>
    public static PowerupTypes getPowerupTypeByName(string name)
    {
if ((!string.IsNullOrEmpty(name) && name != string.Empty))
{
foreach (PowerupTypes powerupType in powerupTypeArray)
{
if ((powerupType.ToString() == name))
{
return powerupType;
}

}
UnityEngine.Debug.LogError("Can't find any powerupType with the name '" + name + "'");
}

return PowerupTypes.None;
    }
    public virtual PowerupTypes getPowerupByIndex(int idx)
    {
// An index outside the array throws; a None entry logs an error and returns the enum's default
// value.
PowerupTypes powerup = allowedPowerupTypes[idx];
if (powerup != PowerupTypes.None)
{
return powerup;
}
else
{
UnityEngine.Debug.LogError("Can't find a powerup with the index = " + idx);
return new PowerupTypes();
}

    }
    /// <summary>
    /// Returns display names, and null for any value not listed, None included.
    /// </summary>
    public static string getPowerupNameString(PowerupTypes powerup)
    {
string powerupName;
powerupName = null;
switch(powerup){
case PowerupTypes.Booster: powerupName = "BOOSTER";break;
case PowerupTypes.BulletTime: powerupName = "SLOW MOTION";break;
case PowerupTypes.Shield: powerupName = "SHIELD";break;
case PowerupTypes.Mines: powerupName = "MINES";break;
case PowerupTypes.Magnet: powerupName = "MAGNET";break;
case PowerupTypes.Thief: powerupName = "BURGLAR KEY";break;
case PowerupTypes.Guide: powerupName = "GUIDE";break;
case PowerupTypes.Randomize: powerupName = "SURPRISE ME";break;
            }

return powerupName;
    }
    public static string getPowerupSpriteName(PowerupTypes powerup)
    {
// For example, Magnet gives "content_MagnetIcon".
return "content_" + powerup.ToString() + "Icon";
    }
}
