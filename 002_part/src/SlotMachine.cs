/*
 * Animates a vertical reel. While rolling, FixedUpdate moves rollingContent down by speed each
 * step and lifts it by rewindDistance once it has dropped that far below its start. spin finds the
 * target object by name, starts rolling and starts onDuration, which sets selected after
 * rollingTime. From then on, each step checks whether the target is within speed of initialItemY;
 * if so it snaps the target there, stops and triggers spinComplete. Start gathers scene objects by
 * name, sizes the roller sprites and clipping camera to the screen, and measures the wrap span,
 * while a levelComplete event shows the spinner and asks ReplayManager to load the selected level.
 */
using System.Collections;
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class SlotMachine : MonoBehaviour
{
    public int speed;
    public float rollingTime;
    public int clippingCameraOffset;
    public AudioClip startSlotsSound;
    public AudioClip rollingSlotsSound;
    public AudioClip slotPrizeSound;
    private int screenWidth;
    private int screenHeight;
    private Config config;
    private Background background;
    private tk2dBaseSprite rollerBackground;
    private tk2dBaseSprite rollerForeground;
    private MoonsterAppearance moonsterAppearance;
    private GameObject rollingContent;
    private Vector3 originalPosition;
    private bool rolling;
    private bool selected;
    private float initialItemY;
    private GameObject selectedObject;
    private tk2dCamera clippingCamera;
    private ReplayManager replayManager;
    /// <summary>
    /// Height of one full cycle of the reel content, set by updateRepeatedItemPosition.
    /// </summary>
    public float rewindDistance;
    private GameObject spinner;

    public virtual void Start()
    {
        config = (Config)Object.FindObjectOfType(typeof(Config));
        // Without a Config in the scene, one is instantiated from the Config resource.
        if (config == null)
        {
            config = (Object.Instantiate(Resources.Load("Config")) as GameObject).GetComponent<Config>();
        }
        spinner = GameObject.Find("Spinner");
        replayManager = (ReplayManager)Object.FindObjectOfType(typeof(ReplayManager));
        background = (Background)Object.FindObjectOfType(typeof(Background));
        // Each Find here expects the named object to exist; a missing one throws on GetComponent.
        rollerBackground = GameObject.Find("SlotMachine").GetComponent<tk2dBaseSprite>();
        rollerForeground = GameObject.Find("RollerForeground").GetComponent<tk2dBaseSprite>();
        moonsterAppearance = (MoonsterAppearance)Object.FindObjectOfType(typeof(MoonsterAppearance));
        rollingContent = GameObject.Find("RollingContent");
        clippingCamera = GameObject.Find("ClippedCamera").GetComponent<tk2dCamera>();
        screenWidth = Camera.main.GetComponent<tk2dCamera>().nativeResolutionWidth;
        screenHeight = Camera.main.GetComponent<tk2dCamera>().nativeResolutionHeight;
        Vector3 backgroundSize = rollerBackground.visibleSize;
        // The roller sprites follow the native width, e.g. 640 gives a background 580 wide and a
        // foreground 604 wide.
        backgroundSize.x = screenWidth - 60;
        rollerBackground.visibleSize = backgroundSize;
        Vector3 foregroundSize = rollerForeground.visibleSize;
        foregroundSize.x = screenWidth - 36;
        rollerForeground.visibleSize = foregroundSize;
        float targetWidth = Camera.main.GetComponent<tk2dCamera>().TargetResolution.x;
        float targetHeight = Camera.main.GetComponent<tk2dCamera>().TargetResolution.y;
        // Target height scaled to the native width, and half of the amount by which it exceeds the
        // native height.
        float scaledHeight = targetHeight * screenWidth / targetWidth;
        float verticalOffset = (scaledHeight - screenHeight) / 2f;
        float backgroundY = rollerBackground.transform.localPosition.y;
        float backgroundHeight = rollerBackground.visibleSize.y;
        float viewportHeight = clippingCamera.viewportRegion[3];
        // When target height exceeds 1.5 times the width, the background height cancels out and y
        // becomes scaledHeight minus verticalOffset plus backgroundY minus half the viewport
        // height. For example, 1000, 50, -200 and a viewport of 300 give 1000 - 50 - 200 - 150 =
        // 600; otherwise y is fixed at 525.
        if (!(targetHeight / targetWidth <= 1.5f))
        {
            clippingCamera.viewportRegion.y = scaledHeight - verticalOffset - backgroundHeight / 2f + backgroundY + (backgroundHeight - viewportHeight) / 2f;
        }
        else
        {
            clippingCamera.viewportRegion.y = 525f;
        }
        // Read after layout; FixedUpdate rewinds against this start position.
        originalPosition = rollingContent.transform.position;
        initialItemY = GameObject.Find("UndefinedBottom").transform.position.y;
        EventManager.subscribe("levelComplete", new CallableAction(onLevelComplete), this);
        updateRepeatedItemPosition();
        if (spinner)
        {
            spinner.gameObject.SetActive(false);
        }
        if (moonsterAppearance)
        {
            // The face is set inside the callback, after the appearance has been loaded.
            CustomizationLogic.getActiveMoonsterAppearance(new CallableAction<SimpleJSON.JSONNode>((SimpleJSON.JSONNode appearance) =>
            {
                moonsterAppearance.load(appearance);
                moonsterAppearance.updateFace(MoonsterFaceStates.face_normal_front);
            }), this);
        }
    }

    public virtual void updateRepeatedItemPosition()
    {
        float topItemY = initialItemY;
        Transform undefinedTop = GameObject.Find("UndefinedTop").transform;
        // GetComponentsInChildren also returns rollingContent itself and deeper descendants, so
        // the parent check keeps direct children only.
        Component[] children = rollingContent.transform.GetComponentsInChildren(typeof(Transform));
        int i = 0;
        for (int count = children.Length; i < count; i++)
        {
            Transform child = (Transform)children[i];
            if (child.parent == rollingContent.transform)
            {
                topItemY = Mathf.Max(child.position.y, topItemY);
            }
        }
        // UndefinedTop goes 216 above the highest child, e.g. initialItemY 0 and top child 864 put
        // it at 1080, giving rewindDistance 1080.
        float repeatedItemY = topItemY + 216f;
        Vector3 position = undefinedTop.position;
        position.y = repeatedItemY;
        undefinedTop.position = position;
        rewindDistance = repeatedItemY - initialItemY;
    }

    public virtual void FixedUpdate()
    {
        if (rolling)
        {
            Vector3 position = rollingContent.transform.position;
            position.y = position.y - speed;
            rollingContent.transform.position = position;
            // With start 0, rewind 1080 and speed 30, content at -1090 is lifted to -10.
            if (rollingContent.transform.position.y + rewindDistance < originalPosition.y)
            {
                Vector3 rewoundPosition = rollingContent.transform.position;
                rewoundPosition.y = rewoundPosition.y + rewindDistance;
                rollingContent.transform.position = rewoundPosition;
            }
            if (selected)
            {
                float distance = Mathf.Abs(selectedObject.transform.position.y - initialItemY);
                // A window one step wide avoids needing an exact match, since positions move in
                // steps of speed; only the selected object is snapped, and with speed 0 the check
                // never passes.
                if (distance < speed)
                {
                    rolling = false;
                    selected = false;
                    Vector3 selectedPosition = selectedObject.transform.position;
                    selectedPosition.y = initialItemY;
                    selectedObject.transform.position = selectedPosition;
                    if (moonsterAppearance)
                    {
                        moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_front);
                    }
                    EventManager.trigger("spinComplete");
                }
            }
        }
    }

    public virtual void spin(object selectedObjectName)
    {
        AudioSource.PlayClipAtPoint(startSlotsSound, Camera.mainCamera.transform.position);
        if (moonsterAppearance)
        {
            moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_up);
        }
        object objectName = selectedObjectName;
        // Non-string names are converted with the Boo runtime before the lookup.
        if (!(selectedObjectName is string))
        {
            objectName = RuntimeServices.Coerce(objectName, typeof(string));
        }
        selectedObject = GameObject.Find((string)objectName);
        if (selectedObject)
        {
            rolling = true;
            StartCoroutine_Auto(onDuration());
        }
        else
        {
            // No object means no roll, so spinComplete is never triggered for this call.
            Debug.LogError("SlotMachine.spin() cant find selected object, selectedObjectName = " + selectedObjectName);
        }
    }

    public virtual IEnumerator onDuration()
    {
        AudioSource.PlayClipAtPoint(rollingSlotsSound, Camera.mainCamera.transform.position);
        yield return new WaitForSeconds(rollingTime);
        AudioSource.PlayClipAtPoint(slotPrizeSound, Camera.mainCamera.transform.position);
        // Stopping is only checked once rollingTime has passed and this flag is set.
        selected = true;
    }

    public virtual void onLevelComplete()
    {
        // Shows the spinner, if the scene has one, before loading; the level only loads when a
        // ReplayManager exists.
        if (spinner)
        {
            spinner.gameObject.SetActive(true);
        }
        ReplayManager replayManager = (ReplayManager)Object.FindObjectOfType(typeof(ReplayManager));
        if (replayManager)
        {
            replayManager.loadSelectedLevel();
        }
    }
}
