using UnityEngine;
using System;
using SimpleJSON;

[System.Serializable]
public class ErrorReporter : MonoBehaviour {
	
	public bool suppressReports;
	// Only send a report once in this second timeframe
	public float throttleTime;
	
	// Advanced client configuration
	
	public int maximalLogHeaderLength;
	public int maximalLogFooterLength;
	
	private String logCopy = String.Empty;	
	
	// A setting to enable/disable error reporting, defaults to enabled
	
	bool isEnabled = true;

	private float timeFbTokenReceived;
	
	private bool hasConnectedThisSession;
	
	private float throttledUntil;
	private bool hasPendingErrorReport;
	private String pendingErrorMessage;
	private String pendingErrorStack;
	
	public virtual void Awake () {
		// Every Unity log line passes through captureLog, so that method has to stay cheap and
		// must not log anything itself.
		Application.RegisterLogCallback(captureLog);		
		EventManager.subscribe("upToDate", new CallableHandler(new System.Action(onUpToDate)), this);
		EventManager.subscribe("loginAttempt", new CallableHandler(new System.Action(onLoginAttempt)), this);
		suppressReports = false;
	}

	public virtual void onLoginAttempt()
	{
		// Starts the 45 second connection watchdog only until the first successful sync in this
		// session.
		if(!hasConnectedThisSession)
			timeFbTokenReceived = Time.realtimeSinceStartup;
	}

	public virtual void onUpToDate()
	{
		timeFbTokenReceived = 0;
		hasConnectedThisSession = true;

		Config cfg = (Config) Config.FindObjectOfType(typeof(Config));
		if(cfg && cfg.economySettings != null)
		{
			JSONClass economySettings = cfg.economySettings;
			
			if(economySettings.HasKey("disableErrorReporting") && economySettings["disableErrorReporting"].Value.ToLower() == "true") {
				isEnabled = false;
			}
			
			if(economySettings.HasKey("maximalLogHeaderLength")) {
				maximalLogHeaderLength = economySettings["maximalLogHeaderLength"].AsInt;
				// The footer length is read without its own key check, so a missing key gives 0.
				maximalLogFooterLength = economySettings["maximalLogFooterLength"].AsInt;				
			}
		}
	}
	
	public void Update () {
		// Uses real time, so the watchdog keeps counting while Time.timeScale is paused.
		if (timeFbTokenReceived > 0 && Time.realtimeSinceStartup > timeFbTokenReceived + 45f) {
			
			Debug.LogException(new Exception("We haven't been able to connect for 45 seconds, let's send an error log"));
			timeFbTokenReceived = 0;
			
			EventManager.trigger("connectionLost");
		}
		
		// Only the latest error held back during throttling is sent. Earlier ones are overwritten.
		if(hasPendingErrorReport && Time.time > throttledUntil) {
			// Only send one report per X seconds
			sendPendingErrorReport();
			hasPendingErrorReport = false;
		}
	}
	
	public bool shouldIgnore (String stack)
	{
		return false;
	}
	
	public void captureLog(String logString, String stacktrace, LogType type) 
	{		
		// If error reporting is not enabled, exit this function
		if (!isEnabled) return;
		
		//trim logString if it is a plain log message
		if(type == LogType.Log && logString.Length > 500) logString = logString.Substring(0, 500);
		
		// Append the log to the logCopy
		logCopy += type.ToString().Substring(0, 3)+" "+Time.realtimeSinceStartup.ToString("F2")+": "+logString+"\r\n";
		
		// Only append the stacktrace if it's a warning, assert, error or exception
		if (type != LogType.Log && !shouldIgnore(stacktrace)) {		
			logCopy += stacktrace;
			logCopy += "------------------------------------------------------------------------------\r\n";
			
			// Only send the report if it's a fatal exception or error
			
			if (type == LogType.Exception || type == LogType.Error)
				
				if(!suppressReports && !(Time.time <= throttledUntil)) sendErrorReport(logString, stacktrace);					
				// Prepare to send another error report when allowed; a suppressed one is not kept
				else if (!suppressReports)
				{ 			
					pendingErrorMessage = logString; 
					pendingErrorStack = stacktrace; 
					hasPendingErrorReport = true; 
				}		
		}
	}
	public void sendPendingErrorReport() {
		sendErrorReport(pendingErrorMessage, pendingErrorStack);
	}
	
	public void sendErrorReport(String errorMessage, String stack) 
	{		
		JSONClass jsonData = new JSONClass();
		String slicedLogForServer = null;
		if((Application.loadedLevelName.StartsWith("Level") || Application.loadedLevelName.StartsWith("Tutorial"))
			&& logCopy.Length > (maximalLogHeaderLength + maximalLogFooterLength) ) {
			// Only in Level or Tutorial scenes is the log cut to its head and tail. Example:
			// header 1000 and footer 2000 send the first 1000 and last 2000 characters.
			slicedLogForServer = logCopy.Substring(0, maximalLogHeaderLength) + "\n...\n\n" + logCopy.Substring(logCopy.Length - maximalLogFooterLength);
		} else {
			slicedLogForServer = logCopy;
		}
		jsonData["message"] = new JSONData(errorMessage);		
		jsonData["log"] = new JSONData(slicedLogForServer);
		jsonData["stack"] = new JSONData(stack);		
		WebViewObject.send("exception", jsonData);
		// The throttle window starts at the send, so with throttleTime 10 a second error within 10
		// seconds waits in the pending slot.
		throttledUntil = Time.time + throttleTime;
	}
}
