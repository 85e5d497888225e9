/*
 * Resets the app when this object starts. It clears the confirmation wait, logs out of Facebook if
 * the saved flag reads "true", and destroys the Config, WebViewObject and ReplayManager objects
 * found in the scene. It then loads the Loader scene after these objects have been removed.
 */
using UnityEngine;
using System;

[Serializable]
public class RestartApp : MonoBehaviour
{
	public virtual void Start()
	{
		TimeManager.setWaitingFor("confirmation", false);
		if (PlayerPrefs.GetString("facebookConnected") == "true")
		{
			var facebookConnector = (FacebookConnector)FindObjectOfType(typeof(FacebookConnector));
			if (facebookConnector)
				facebookConnector.logout();
		}
		var config = (Config)FindObjectOfType(typeof(Config));
		if (config)
			UnityEngine.Object.Destroy(config.gameObject);
		var webviewObject = (WebViewObject)FindObjectOfType(typeof(WebViewObject));
		if (webviewObject != null)
			UnityEngine.Object.Destroy(webviewObject.gameObject);
		var replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		if (replayManager)
			UnityEngine.Object.Destroy(replayManager.gameObject);
		Application.LoadLevel("Loader");
	}
}
