/*
 * Shows the current coin balance on a tk2d text mesh, rewriting it at start and whenever the
 * currency manager announces a balance change.
 */
using UnityEngine;

public class CurrencyLabel : MonoBehaviour
{

  private tk2dTextMesh label;

  public virtual void Start()
  {
    label = (tk2dTextMesh) GetComponent(typeof(tk2dTextMesh));
    EventManager.subscribe("currencyBalanceUpdated", this.updateLabel, this);

    updateLabel();
  }

  public virtual void updateLabel()
  {
    setLableTo(CurrencyManager.getCurrentBalance() + "");
  }

  public virtual void setLableTo(string text)
  {
    label.text = text;
    label.Commit();
  }
}
