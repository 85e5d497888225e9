/*
 * Moves a selector marker sideways to selectedPowerupItem's x and broadcasts "powerupSelected"
 * with that item, then plays a sound at the main camera's position. Both handlers run when the
 * tk2dUIItem is released. Start also collects the PowerupBarItems under the parent into items.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class PowerupSelector : MonoBehaviour
{
    public tk2dUIItem uiItem;

    public PowerupBarItem selectedPowerupItem;

    public AudioClip powerupSelectedSound;

    private Component[] items;

    public virtual void Start()
    {
        uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
        // The handlers run in the order they are added, so the move and the broadcast happen
        // before the sound plays.
        uiItem.OnRelease += new Action(onPowerupSelected);
        uiItem.OnRelease += new Action(playSelectionSound);
        items = transform.parent.GetComponentsInChildren(typeof(PowerupBarItem));
    }

    public virtual void Update()
    {
    }

    public virtual void onPowerupSelected()
    {
        float x = selectedPowerupItem.transform.position.x;
        Vector3 position = transform.position;
        position.x = x;
        transform.position = position;
        EventManager.trigger("powerupSelected", new UnityScript.Lang.Array(new object[1] { selectedPowerupItem }));
    }

    public virtual void playSelectionSound()
    {
        Debug.Log("Play sound!");
        AudioSource.PlayClipAtPoint(powerupSelectedSound, Camera.mainCamera.transform.position);
    }

    public virtual void Main()
    {
    }
}
