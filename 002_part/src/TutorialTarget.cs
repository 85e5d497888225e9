using SimpleJSON;
using System.Collections;
using UnityEngine;

/// <summary>
/// Marks a tutorial object that, while active, becomes the camera's focus and shows a labelled
/// annotation sign when the coach gives an instruction. Coach and pull events show or clear the
/// sign, and a chapter success deactivates it. The sign's type and text are chosen from the
/// object's name. It is coloured with the current player's primary body color, cached at start.
/// </summary>
public class TutorialTarget : MonoBehaviour
{

  public bool isActive;
  public bool signShowing;
  private Vector3 originalScale;
  private Annotation annotation;
  private MoonsterAppearance appearance;

  public virtual void Start()
  {
    originalScale = transform.localScale;
    appearance = (MoonsterAppearance) GameObject.FindGameObjectWithTag("CurrentPlayer").GetComponent(typeof(MoonsterAppearance));
    EventManager.subscribe("coachSaying", this.onCoachSaying, this);
    EventManager.subscribe("restorePull", this.showSignIfActive, this);
    EventManager.subscribe("removeHalfPull", this.clearSign, this);
    EventManager.subscribe("chapterSuccess", delegate()
    {
      isActive = false;
    }, this);
  }

  public virtual void setActive()
  {
    isActive = true;
  }

  public virtual void onCoachSaying(MoonsterCoachSaying currentSaying)
  {
    if (currentSaying && isActive)
    {
      // Fail feedback does not move the camera focus; any other saying from the active target
      // does.
      if (currentSaying.type != SayingTypes.FailFeedback) {
        ((ZoomAndPan) FindObjectOfType(typeof(ZoomAndPan))).tutorialTarget = gameObject;
      }
      if (currentSaying.type == SayingTypes.Instruction) StartCoroutine(showSign());
    }
  }


  public virtual void showSignIfActive()
  {
    if (isActive) StartCoroutine(showSign());
  }

  public virtual IEnumerator showSign()
  {
    // The 0.3 second delay comes before the annotation is fetched and shown.
    yield return new WaitForSeconds(.3f);


    AnnotationTypes annotationType = 0;
    string text = null;
    // The object name picks the annotation; an unlisted name leaves type 0 and null text.
    switch (gameObject.name)
    {
      case "FinishLine":
                annotationType = AnnotationTypes.FinishLine;
                text = "FINISH LINE";
                break;
      case "Moonster":
                annotationType = AnnotationTypes.Loony;
                text = "HIT TO STEAL";
                break;

      case "ExtraPull":
                annotationType = AnnotationTypes.Sundrop;
                text = "EXTRA MOVE";
                break;
      case "Jackpot":
                annotationType = AnnotationTypes.Jackpot;
                text = "JACKPOT=10 GEMS";
                break;
    }
    annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform.parent, annotationType);
    // The annotation is fetched on every call, but signShowing keeps it from being shown twice
    // until clearSign resets the flag.
    if (!signShowing)
    {
      signShowing = true;
      annotation.show(text, appearance.primaryBodyColor, true);
    }
  }


  public virtual void clearSign()
  {
    if (annotation)
    {
      annotation.hide();
      // The annotation object is destroyed, so the next showSign has to get a new one.
      Destroy(annotation.gameObject);
    }
    signShowing = false;
  }

  public virtual IEnumerator blink()
  {
    // Alternates 1.5x and normal scale every half second while the sign shows, then restores the
    // original scale.
    while (signShowing)
    {
      transform.localScale = originalScale * 1.5f;
      yield return new WaitForSeconds(0.5f);
      transform.localScale = originalScale;
      yield return new WaitForSeconds(0.5f);
    }
    transform.localScale = originalScale;
  }
}
