// Stand-in for the GameAnalytics SDK's GA_SystemTracker: the component the game creates from the
// "GA_SystemTracker" prefab, looks up and destroys. It tracks nothing.
using UnityEngine;

public class GA_SystemTracker : MonoBehaviour {
}
