using UnityEngine;

[System.Serializable]
public class FenralinButton : MonoBehaviour
{
	//variables
	public string eventName;
	
	public bool isEnabled = true;
	
	public ButtonExtension specificLogic;
	
	public string buttonText;
	
	private tk2dUIItem uiItem;
	
	private tk2dTextMesh label;

	//methods
	public void Start ()
	{
		label = GetComponentInChildren(typeof(tk2dTextMesh)) as tk2dTextMesh;
		
		// Start runs after OnEnable, so a button flagged disabled in the editor gets its disable
		// logic here even though the component stays active.
		if (!isEnabled)
			OnDisable();
	}

	public void setEnabled (bool value)
	{
		// Repeating the same state is ignored so handlers are never subscribed twice.
		if (isEnabled == value) return;
		
		isEnabled = value;
		
		if (isEnabled)
			OnEnable();
		else
			OnDisable();
	}

	public void OnEnable ()
	{
		// OnEnable can run before Start, so the label is also fetched here.
		if (!label)
			label = GetComponentInChildren(typeof(tk2dTextMesh)) as tk2dTextMesh;
		
		//if a label for this button was present then set the initial value
		if (label && buttonText != null && buttonText != "")
		{
			label.text = buttonText;
			label.Commit();
		}
		
		// OnEnable can run before Start, so the item is fetched here rather than in Start.
		if (!uiItem)
			uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));

		// A button flagged disabled is left unsubscribed, also when its object is activated again.
		if (!isEnabled) return;

		uiItem.OnClickUIItem += onClick;
		uiItem.OnDownUIItem += onDown;
		uiItem.OnUpUIItem += onUp;
		
		if (specificLogic && specificLogic.enableHandler != null)
			specificLogic.enableHandler.Call(new object[0]);
	}

	public void OnDisable ()
	{
		// This expects OnEnable to have run first; otherwise the item is still null.
		uiItem.OnClickUIItem -= onClick;
		uiItem.OnDownUIItem -= onDown;
		uiItem.OnUpUIItem -= onUp;
		
		if (specificLogic && specificLogic.disableHandler != null)
			specificLogic.disableHandler.Call(new object[0]);
	}

	public void onClick(tk2dUIItem item)
	{
		//check for web views.  if one is there do not relay the touch even.  just return
		if (FindObjectOfType(typeof(WebViewObject)) && ((WebViewObject)FindObjectOfType(typeof(WebViewObject))).shouldBeVisible) 
		{
			Debug.Log("FenralinButton (" + eventName + ") got click through webview, ignore");
			return;
		}
		
		// An empty event name skips the broadcast but still runs the button's own click logic.
		if (eventName != string.Empty)
		{		
			Debug.Log(eventName + " button clicked");
			EventManager.trigger(eventName);
		}
		
		if (specificLogic && specificLogic.clickHandler != null)
			specificLogic.clickHandler.Call(new object[0]);
	}
	
	public void onDown(tk2dUIItem item)
	{
		if (specificLogic && specificLogic.downHandler != null)
			specificLogic.downHandler.Call(new object[0]);
	}
	
	public void onUp(tk2dUIItem item)
	{
		if (specificLogic && specificLogic.upHandler != null)
			specificLogic.upHandler.Call(new object[0]);
	}
}
