/*
 * Runs a publish/subscribe hub keyed by topic name, whose static lists are shared by every
 * instance. CallableHandler wraps a delegate and fits an argument array to its parameters, and
 * Subscription adds a context and extra arguments to each handler. trigger passes relay
 * subscriptions on to the web view and calls other handlers whose context is still alive. Messages
 * from the WebViewObject become triggers marked as coming from the web, so they are not echoed
 * back, and "subscribe" messages register the relay for a topic. Update attaches the message
 * handler once a WebViewObject exists.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using UnityScript.Lang;

public class CallableHandler : Boo.Lang.ICallable {
	public readonly System.Delegate target;
	
	public CallableHandler(System.Delegate target) {
		this.target = target;
	}
	
	public object Call(object[] args) {
		System.Reflection.ParameterInfo[] parameters = target.Method.GetParameters();
		int parameterCount = parameters.Length;
		// Extra arguments are dropped; three arguments to a one-parameter handler pass only the
		// first.
		if(args.Length > parameterCount) System.Array.Resize(ref args, parameterCount);
		// Missing arguments get their type's default and the others are coerced to the parameter's
		// type (a float to an int, a JSON node to a string), as the Boo runtime fitted them.
		object[] fitted = new object[parameterCount];
		for(int i = 0; i < parameterCount; i++) {
			System.Type type = parameters[i].ParameterType;
			fitted[i] = i < args.Length ? Boo.Lang.Runtime.RuntimeServices.Coerce(args[i], type) : (type.IsValueType ? System.Activator.CreateInstance(type) : null);
		}
		return target.DynamicInvoke(fitted);
	}
	
	public override bool Equals(object other) {
		CallableHandler handler = other as CallableHandler;
		// Delegate equality compares method and target, so two wrappers around the static
		// triggerToJS are equal; trigger relies on this to spot relay subscriptions.
		return handler != null && object.Equals(target, handler.target);
	}
	
	public override int GetHashCode() {
		return target.GetHashCode();
	}
}

[System.Serializable]
public class Subscription {
	public Boo.Lang.ICallable handler;
	public object context;
	/// <summary>
	/// Appended after the trigger's own arguments on each call.
	/// </summary>
	public Array args;
		
	public Subscription(Boo.Lang.ICallable handler, object context, Array args) {
		this.handler = handler;
		this.context = context;
		this.args = args;
	}
}

[System.Serializable]
public class EventManager : MonoBehaviour { 
	
	[System.NonSerialized] 
	static WebViewObject webViewObject;
	
	[System.NonSerialized] 
	static Dictionary<string, Array> _topicList = new Dictionary<string, Array>();
	
	public virtual void Start() {
		//just hacking the proxy
		EventManagerProxy.registerActualManager(new EMImplementation());
		
		// Web messages arrive as a single JSONNode argument, the whole message, which this handler
		// receives.
		EventManager.subscribe("getPlayerPref", new CallableHandler(new System.Action<JSONNode>(this.onGetPlayerPref)), this);
	}
	
	public virtual void Update() {
		// Searched for on each frame until found; after that the handler is added only once.
		if(webViewObject == null) {
			webViewObject = FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
			if(webViewObject != null) webViewObject.onMessageFromWebView += onMessageFromWebView;
		}
	}
	
	public virtual void onGetPlayerPref(JSONNode message) {
		string key = message["data"]["key"];
		string type = message["data"]["type"];		
		
		if(PlayerPrefs.HasKey(key)) {
			// When the key exists but the type is none of these three, no reply is sent.
			switch(type) {
				case "string":
					// The reply topic is the prefix plus the key, e.g. "onGetPlayerPrefvolume"; a
					// missing key replies with the string "null".
					WebViewObject.send("onGetPlayerPref"+key, new JSONData(PlayerPrefs.GetString(key)));
					break;
				case "int":
					WebViewObject.send("onGetPlayerPref"+key, new JSONData(PlayerPrefs.GetInt(key)));
					break;
				case "float":
					WebViewObject.send("onGetPlayerPref"+key, new JSONData(PlayerPrefs.GetFloat(key)));
					break;
			}
		} else {
			WebViewObject.send("onGetPlayerPref"+key, new JSONData("null"));
		}
	}

	public static void subscribe(string topicName, Boo.Lang.ICallable handler, object context) { 
		EventManager.subscribe(topicName, handler, context, new Array()); 
	}
	
	public static void subscribe(string topicName, System.Delegate handler, object context) {
		EventManager.subscribe(topicName, new CallableHandler(handler), context);
	}

	public static void subscribe(string topicName, System.Delegate handler, object context, Array args) {
		EventManager.subscribe(topicName, new CallableHandler(handler), context, args);
	}
	
	public static void subscribe(string topicName, Boo.Lang.ICallable handler, object context, Array args) { 
		Subscription subscriber = new Subscription(handler, context, args);
		// A topic's list is created on its first subscription.
		if(!_topicList.ContainsKey(topicName)) _topicList.Add(topicName, new Array()); 
		_topicList[topicName].push(subscriber);
	}
	
	public static void trigger(string topicName) { 
		EventManager.trigger(topicName, new Array());
	}
	
	public static void trigger(string topicName, float arg) {
		Array args = new Array();
		args.Push(arg);
		EventManager.trigger(topicName, args);
	}
	
	public static void trigger(string topicName, string arg) {
		EventManager.trigger(topicName, new Array(arg));
	}
	
	public static void trigger(string topicName, Array args) { 
		EventManager.trigger(topicName, args, false);
	}
	
	public static void trigger(string topicName, Array args, bool fromWeb) {	
	    if(_topicList.ContainsKey(topicName)) {
			foreach (Subscription subscription in _topicList[topicName]) {
				// Trigger arguments [a] with subscription arguments [b] give [a, b]. Relay
				// subscriptions forward only when the trigger did not come from the web; other
				// handlers run only when their context is a live Unity object or a non-null
				// object, so relay subscriptions with a null context are skipped for web triggers.
				Array allArgs = args.Concat(subscription.args);
				//if the subscriber is the web view and the trigger did not come from it, relay it to the other side
				if(object.Equals(subscription.handler, new CallableHandler(new System.Action<string, Array>(triggerToJS))) && !fromWeb) triggerToJS(topicName, args);
				
				//otherwise invoke handlers that have a context
				else if(subscription.context is Object ? (bool)(Object)subscription.context : subscription.context != null) {					
					// Handlers get at most three arguments; more logs an error and skips this
					// subscriber.
					switch(allArgs.length) {
						case 0 : subscription.handler.Call(new object[0]); break;
						case 1 : subscription.handler.Call(new object[] { allArgs[0] }); break;
						case 2 : subscription.handler.Call(new object[] { allArgs[0], allArgs[1] }); break;
						case 3 : subscription.handler.Call(new object[] { allArgs[0], allArgs[1], allArgs[2] }); break;
						default : Debug.LogError("Trying to invoke event handler for "+topicName+" with more than 3 args. Please add more cases to EventManager.trigger");
							Debug.LogWarning("Args are: "+allArgs);
							break;
					}
				}
			}
	    }
	} 
	
	/// <summary>
	/// Handles three message kinds: an emulated trigger, a JS subscription, and any other message,
	/// which is triggered under its "what" topic.
	/// </summary>
	public static void onMessageFromWebView(JSONNode messageObject) {
		Array msgArgs = new Array();
		if(messageObject["what"].Value == "emulateUnityTrigger") {
			// Reads at most the first three args and skips empty ones.
			for(int i = 0;i<3;i++) {
				if(messageObject["data"]["args"][i].Value != string.Empty) msgArgs.Push(messageObject["data"]["args"][i]);
			}
			EventManager.trigger(messageObject["data"]["topic"].Value, msgArgs, true);
		} else if(messageObject["what"].Value == "subscribe") {
			Debug.Log("Subscribing JS to "+messageObject["data"]["topic"].Value);
			// Registered with a null context, so it can only fire through the relay branch of
			// trigger.
			EventManager.subscribe(messageObject["data"]["topic"].Value, new CallableHandler(new System.Action<string, Array>(triggerToJS)), null);
		}
		else {
			// The whole message is the single argument, as onGetPlayerPref expects.
			msgArgs.push(messageObject);
			EventManager.trigger(messageObject["what"].Value, msgArgs, true);
		}
	}
	
	
	//............	
	//Generic handlers, like relay
	//............
	public static void triggerToJS (string topic, Array argsFromTrigger) {
		// Builds {"what": topic, "data": [args...]} for the web view.
		JSONClass triggerObject = new JSONClass();
		JSONNode argsObject = null;
		triggerObject["what"] = topic;
		triggerObject["data"] = new JSONArray();
		
		if (argsFromTrigger != null)
			for (int i = 0; i < argsFromTrigger.length; i++) {
				// Each argument is parsed as JSON text by wrapping it in brackets, so plain
				// strings without quotes may not parse as intended. Numbers are written with the
				// invariant culture, so 1.5 stays one number under any locale.
				argsObject =  JSON.Parse("[" + System.Convert.ToString(argsFromTrigger[i], System.Globalization.CultureInfo.InvariantCulture) + "]").AsArray[0];
				// Each parsed argument becomes one element of the data array.
				triggerObject["data"].Add(argsObject);
			}
			
		//stringify and send
		WebViewObject.send(triggerObject, true);
	}
}
