// Stand-in for the GameAnalytics SDK's GA_Queue: there is no queue, ForceSubmit only logs.
using UnityEngine;

public static class GA_Queue {
	public static void ForceSubmit() {
		Debug.Log("GA queue: ForceSubmit");
	}
}
