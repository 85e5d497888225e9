// Stand-in for 2D Toolkit's UI: tk2dUIItem (a touchable item that raises events when pressed and
// released), tk2dUIManager (the input loop), tk2dUIDragItem, tk2dUITweenItem,
// tk2dUIDropDownMenu and tk2dUIScrollableArea. Nothing touches the screen on this machine:
// whoever plays a scene clicks an item with simulateClick(), or presses and releases it with
// simulatePress() / simulateRelease(); the touch position is the mouse position or first touch
// given to UnityEngine.Engine.
using System;
using UnityEngine;

/// <summary>Where a touch is on the screen, in pixels.</summary>
public struct tk2dUITouch {
	public Vector2 position;
	public tk2dUITouch(Vector2 position) { this.position = position; }
}

public class tk2dUIItem : MonoBehaviour {
	public event Action OnDown, OnUp, OnClick, OnRelease;
	public event Action<tk2dUIItem> OnDownUIItem, OnUpUIItem, OnClickUIItem, OnReleaseUIItem;

	/// <summary>True from a press until its release.</summary>
	public bool isPressed { get; private set; }

	/// <summary>The touch on this item: the first touch if there is one, else the mouse.</summary>
	public tk2dUITouch Touch {
		get { return new tk2dUITouch(Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition); }
	}

	/// <summary>
	/// Whether a touch can reach the item now: it and its object are active, a collider on it (if
	/// any) is enabled, and the UI manager (if any) is enabled.
	/// </summary>
	public bool isTouchable {
		get {
			if (this == null || !enabled || !gameObject.activeInHierarchy) return false;
			Collider c = GetComponent<Collider>();
			if (c != null && !c.enabled) return false;
			tk2dUIManager manager = tk2dUIManager.Instance__NoCreate;
			return manager == null || manager.enabled;
		}
	}

	/// <summary>A tap: press then release over the item, raising OnDown, OnUp, OnClick, OnRelease
	/// (each plain event before its ...UIItem one). Returns false, raising nothing, if the item is
	/// not touchable.</summary>
	public bool simulateClick() {
		if (!simulatePress()) return false;
		simulateRelease();
		return true;
	}

	/// <summary>A finger comes down on the item: raises OnDown. Returns false, raising nothing, if
	/// the item is not touchable or is already pressed.</summary>
	public bool simulatePress() {
		if (isPressed || !isTouchable) return false;
		isPressed = true;
		if (OnDown != null) OnDown();
		if (OnDownUIItem != null) OnDownUIItem(this);
		return true;
	}

	/// <summary>The finger lifts over the item: raises OnUp, OnClick, OnRelease. Does nothing if
	/// the item is not pressed.</summary>
	public void simulateRelease() {
		if (!isPressed) return;
		isPressed = false;
		if (OnUp != null) OnUp();
		if (OnUpUIItem != null) OnUpUIItem(this);
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (OnRelease != null) OnRelease();
		if (OnReleaseUIItem != null) OnReleaseUIItem(this);
	}

	void OnDisable() { isPressed = false; }
}

/// <summary>The UI's input loop: while enabled it raises OnInputUpdate every frame; disabled, no
/// item can be touched.</summary>
public class tk2dUIManager : MonoBehaviour {
	static tk2dUIManager instance;

	public Camera UICamera;
	public event Action OnInputUpdate;

	/// <summary>The manager, made on a new GameObject if there is none.</summary>
	public static tk2dUIManager Instance {
		get {
			tk2dUIManager found = Instance__NoCreate;
			if (found == null) found = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
			return found;
		}
	}

	/// <summary>The manager, or null if there is none.</summary>
	public static tk2dUIManager Instance__NoCreate {
		get {
			if (instance == null) instance = FindObjectOfType<tk2dUIManager>();
			return instance == null ? null : instance;
		}
	}

	void Awake() { if (instance == null) instance = this; }
	void Update() { if (OnInputUpdate != null) OnInputUpdate(); }
}

/// <summary>Base of an item dragged with the touch. uiItem is the item on the same object unless
/// set.</summary>
public class tk2dUIDragItem : MonoBehaviour {
	public tk2dUIItem uiItem;
	/// <summary>Whether a drag is going on.</summary>
	protected bool isBtnActive;
	/// <summary>From the touch point to the item's position when the drag began.</summary>
	protected Vector3 offset;

	void Awake() { if (uiItem == null) uiItem = GetComponent<tk2dUIItem>(); }
}

/// <summary>Scales an item while it is pressed: nothing is drawn, so it does nothing.</summary>
public class tk2dUITweenItem : MonoBehaviour { }

public class tk2dUIDropDownMenu : MonoBehaviour {
	/// <summary>The text of the chosen entry.</summary>
	public string SelectedItem = "";
}

/// <summary>
/// An area scrolled along x by dragging its background: the content moves left as Value goes
/// from 0 to 1 over ContentLength.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour {
	public GameObject contentContainer;
	public tk2dUIItem backgroundUIItem;
	public float ContentLength;
	public event Action<tk2dUIScrollableArea> OnScroll;
	[SerializeField] float scrollValue;

	/// <summary>How far it is scrolled, 0 to 1. Setting it moves the content and raises OnScroll.</summary>
	public float Value {
		get { return scrollValue; }
		set {
			scrollValue = Mathf.Clamp01(value);
			if (contentContainer != null) {
				Vector3 p = contentContainer.transform.localPosition;
				contentContainer.transform.localPosition = new Vector3(-scrollValue * ContentLength, p.y, p.z);
			}
			if (OnScroll != null) OnScroll(this);
		}
	}

	/// <summary>The width along x of the renderers under contentContainer, 0 if there are none.</summary>
	public float MeasureContentLength() {
		if (contentContainer == null) return 0;
		Component[] renderers = contentContainer.GetComponentsInChildren(typeof(Renderer));
		if (renderers.Length == 0) return 0;
		Bounds b = ((Renderer)renderers[0]).bounds;
		foreach (Component c in renderers) {
			Bounds rb = ((Renderer)c).bounds;
			b.Encapsulate(rb.min);
			b.Encapsulate(rb.max);
		}
		return b.size.x;
	}
}
