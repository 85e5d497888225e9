using UnityEngine;
using System;
using System.Runtime.InteropServices;
using SimpleJSON;

public class WebViewObject : MonoBehaviour
{
	private Action<string> callback;
    public event Action<JSONNode> onMessageFromWebView;
    public bool suppressJs;
    public bool isVisible;
    public bool shouldBeVisible;
    public static bool ignoreSend = false;
    public bool isInitialized;
    public string url;
    private bool isHiddenByPopup;

	private bool jsRequestedHide;

#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
	IntPtr webView;

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public IntPtr iPhoneWebView_Init(string gameObjectName);

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public void iPhoneWebView_Destroy(IntPtr webView);

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public void iPhoneWebView_SetMargins(IntPtr webView, int left, int top, int right, int bottom);

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public void iPhoneWebView_SetVisibility(IntPtr webView, bool visibility);

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public void iPhoneWebView_LoadURL(IntPtr webView, string url);

	[System.Runtime.InteropServices.DllImport("WebView")]
	extern static public void iPhoneWebView_EvaluateJS(IntPtr webView, string js);

#elif UNITY_IPHONE
    IntPtr webView;


    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public IntPtr iPhoneWebView_Init (string gameObjectName);

    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public void iPhoneWebView_Destroy (IntPtr webView);

    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public void iPhoneWebView_SetMargins (IntPtr webView, int left, int top, int right, int bottom);

    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public void iPhoneWebView_SetVisibility (IntPtr webView, bool visibility);

    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public void iPhoneWebView_LoadURL (IntPtr webView, string url);

    [System.Runtime.InteropServices.DllImport ("WebView")]
    extern static public void iPhoneWebView_EvaluateJS (IntPtr webView, string js);

#elif UNITY_ANDROID
	AndroidJavaObject webView;
#else
	IntPtr webView;

	[DllImport ("WebView")]
	extern static public IntPtr CWebViewPlugin_Init (string gameObject);

	[DllImport ("WebView")]
	extern static public void CWebViewPlugin_Destroy (IntPtr webView);

	[DllImport ("WebView")]
	extern static public void CWebViewPlugin_SetMargins (IntPtr webView, int left, int top, int right, int bottom);

	[DllImport ("WebView")]
	extern static public void CWebViewPlugin_SetVisibility (IntPtr webView, bool visibility);

	[DllImport ("WebView")]
	extern static public void CWebViewPlugin_LoadURL (IntPtr webView, string url);

	[DllImport ("WebView")]
	extern static public void CWebViewPlugin_EvaluateJS (IntPtr webView, string js);
#endif
    private Vector2 offset;

    public void Init()
    {
        DontDestroyOnLoad(this);

		callback = (msg) => {
            string unescaped = WWW.UnEscapeURL(msg);
            JSONNode jsonNode = JSON.Parse(unescaped).AsObject;
            string what = jsonNode["what"].Value;

            if (what == "setVisiblity")
            {
                bool visible = jsonNode["data"].AsBool;

                if (visible)
                {
                    setViewVisibility(true);
                }
                else
                {
                    jsRequestedHide = true;
                }
            }
            else if (!((what == "log") && !suppressJs) && !((what == "logWarning") && !suppressJs) &&
                  !((what == "logError") && !suppressJs))
            {
                if (what != null)
                {
                    if (what == "webViewObjectInitialized")
                    {
                        isInitialized = true;

                        string bundleVersion = new CurrentBundleVersion().version;
                        if (bundleVersion != string.Empty)
                        {
                            this.EvaluateJS("require('common/util').versionString = '" + bundleVersion + "';");
                        }
                    }

                    onMessageFromWebView(jsonNode);
                }
                else {
                    Debug.LogWarning("Unknown message from JS: " + unescaped);
                }
            }
        };
        offset = new Vector2(0, 0);
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
		webView = iPhoneWebView_Init(name);
#elif UNITY_IPHONE
        webView = iPhoneWebView_Init(name);
#elif UNITY_ANDROID
		webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
		webView.Call("Init", name);
#else
		webView = CWebViewPlugin_Init(name);
#endif
    }

	void OnDestroy()
	{
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
		if (webView == IntPtr.Zero)
			return;

		iPhoneWebView_Destroy(webView);
		webView = IntPtr.Zero;
#elif UNITY_IPHONE
        if (webView == IntPtr.Zero)
            return;

        iPhoneWebView_Destroy (webView);
        webView = IntPtr.Zero;
#elif UNITY_ANDROID
		if (webView == null)
			return;

		webView.Call("Destroy");
#else
		if (webView == IntPtr.Zero)
			return;

		CWebViewPlugin_Destroy(webView);
		webView = IntPtr.Zero;
#endif
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
        offset = new Vector2(left, top);
#elif UNITY_WP8
		if (webView == IntPtr.Zero)
			return;

        offset = new Vector2(left, top);
		iPhoneWebView_SetMargins(webView, left, top, right, bottom);
#elif UNITY_IPHONE
        if (webView == IntPtr.Zero)
            return;

        offset = new Vector2(left, top);
        iPhoneWebView_SetMargins (webView, left, top, right, bottom);
#elif UNITY_ANDROID
		if (webView == null)
			return;

        offset = new Vector2(left, top);
		webView.Call("SetMargins", left, top, right, bottom);
#else
		if (webView == IntPtr.Zero)
			return;

        offset = new Vector2(left, top);
		CWebViewPlugin_SetMargins(webView, left, top, right, bottom);
#endif
	}

	public static bool isInstanceInitialized()
	{
		WebViewObject foundInstance = UnityEngine.Object.FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
		if (foundInstance != null)
		{
			return foundInstance.isInitialized;
		}
		else
		{
		    return false;
		}
	}

    public static bool isViewVisible()
    {
        WebViewObject foundInstance = UnityEngine.Object.FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
        if (foundInstance != null)
        {
            return foundInstance.shouldBeVisible;
        }
        else
        {
            return false;
        }
    }

    public static void setViewVisibility(bool v)
    {
        WebViewObject foundInstance = UnityEngine.Object.FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
        if (foundInstance != null && foundInstance.shouldBeVisible != v)
        {
            WebViewObject.send("visibilityChanged", new JSONData(v));

            EventManagerProxy.trigger("beforeWebviewVisibilityChange");

            foundInstance.shouldBeVisible = v;

            EventManagerProxy.trigger("afterWebviewVisibilityChange");

            foundInstance.SetActualVisibility(
                 foundInstance.shouldBeVisible && !foundInstance.isHiddenByPopup);
        }
    }

    public static void setHiddenByPopup(bool v) {
        WebViewObject foundInstance = UnityEngine.Object.FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
        if (foundInstance != null)
        {
            foundInstance.isHiddenByPopup = v;

            foundInstance.SetActualVisibility(
                 foundInstance.shouldBeVisible && !foundInstance.isHiddenByPopup);
        }
    }

    public void SetActualVisibility(bool v)
    {
        isVisible = v;
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
		if (webView == IntPtr.Zero)
			return;

		iPhoneWebView_SetVisibility(webView, v);
#elif UNITY_IPHONE
        if (webView == IntPtr.Zero)
            return;

        iPhoneWebView_SetVisibility (webView, v);
#elif UNITY_ANDROID
		if (webView == null)
			return;

		webView.Call("SetVisibility", v);
#else
		if (webView == IntPtr.Zero)
			return;

		CWebViewPlugin_SetVisibility(webView, v);
#endif
        if (tk2dUIManager.Instance__NoCreate != null)
        {
            tk2dUIManager.Instance.enabled = !v;
        }
    }

    public void LoadURL(string url)
    {
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
		if (webView == IntPtr.Zero)
			return;

		iPhoneWebView_LoadURL(webView, url);
#elif UNITY_IPHONE
        if (webView == IntPtr.Zero)
            return;

        iPhoneWebView_LoadURL (webView, url);
#elif UNITY_ANDROID
		if (webView == null)
			return;

		webView.Call("LoadURL", url);
#else
		if (webView == IntPtr.Zero)
			return;

		CWebViewPlugin_LoadURL(webView, url);
#endif
    }

    public void EvaluateJS(string js)
    {
#if (UNITY_WEBPLAYER || UNITY_WEBGL)
#elif UNITY_WP8
		if (webView == IntPtr.Zero)
			return;

		iPhoneWebView_EvaluateJS(webView, js);
#elif UNITY_IPHONE
        if (webView == IntPtr.Zero)
            return;

        iPhoneWebView_EvaluateJS (webView, js);
#elif UNITY_ANDROID
		if (webView == null)
			return;

		webView.Call("EvaluateJS", js);
#else
		if (webView == IntPtr.Zero)
			return;

		CWebViewPlugin_EvaluateJS(webView, js);
#endif
    }

    public void CallFromJS(string message)
    {
        if (callback != null)
            callback(message);
    }

    void Start()
    {
        Init();
        SetMargins(0, 0, 0, 0);
        LoadURL(url);
    }

    void Update()
    {
        if (jsRequestedHide)
        {
            jsRequestedHide = false;

            setViewVisibility(false);
        }
    }


	void OnApplicationPause(bool isPaused) {
		if (!PlayerPrefs.HasKey ("facebookConnected"))
		    return;
		
		Debug.Log("OnApplicationPause, notify webview: isPaused = " + isPaused);

		if (isPaused) {
			this.EvaluateJS("window.onPause();");
		} else {
			this.EvaluateJS ("window.onResume();");
		}
		
	}

    public static void send(string what)
    {
        JSONClass message = new JSONClass();
        message["what"] = what;

        send(message);
    }

    public static void send(string what, JSONNode data)
    {
        JSONClass message = new JSONClass();
        message["what"] = what;
        message["data"] = data;

        send(message);
    }

    public static void send(JSONClass message)
    {
        send(message, false);
    }

    public static void send(JSONClass message, bool suppressLog)
    {
        WebViewObject instance = UnityEngine.Object.FindObjectOfType(typeof(WebViewObject)) as WebViewObject;
        if (instance)
        {
            instance.sendToJS(message, suppressLog);
        }
        else if (!ignoreSend)
        {
            Debug.LogError("Trying to send message to WebView before it is initialized");
        }
    }

    public void sendToJS(JSONClass message)
    {
        sendToJS(message, false);
    }

    public void sendToJS(JSONClass message, bool suppressLog)
    {
        if (isInitialized)
        {
            string jsonString = message.ToString();

            if (!suppressLog)
                Debug.Log("webViewObject sending to JS, jsonString = " + jsonString);

            EvaluateJS
            (
                "if (typeof(Unity) == 'object') {" +
                "   Unity.onMessageReceived(" + jsonString + ");" +
                "} else {" +
                "   window.addEventListener('load', function() {" +
                "       Unity.onMessageReceived(" + jsonString + ");" +
                "   }, false);" +
                "}"
            );
        }
        else
        {
            Debug.LogError("Trying to sendToJS before webView init");
        }
    }


}
