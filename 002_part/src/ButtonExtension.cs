/*
 * Base component for a FenralinButton on the same object. Subclasses override the empty on* hooks,
 * and Awake wraps each hook in an ICallable kept in a public handler field for other code to
 * invoke. eventName and isEnabled forward to the FenralinButton, and hide and show move the object
 * and its renderers between layers 9 and 0.
 */
using UnityEngine;
using System;
using Boo.Lang;

[System.Serializable]
public class ButtonExtension : MonoBehaviour {
	public ICallable clickHandler;
	public ICallable downHandler;
	public ICallable upHandler;
	public ICallable enableHandler;
	public ICallable disableHandler;
	FenralinButton fenralinButton;
	
	/// <summary>
	/// Runs its handler and ignores every argument passed to Call.
	/// </summary>
	class Callable : ICallable {
		Action handler;
		
		public Callable(Action handler) {
			this.handler = handler;
		}
		
		public object Call(object[] args) {
			this.handler();
			return null;
		}
	}
	
	public virtual string eventName { get {
		return this.fenralinButton.eventName;
	}set {
		this.fenralinButton.eventName = value;
	}}
	
	public virtual bool isEnabled { get {
		return this.fenralinButton.isEnabled;
	}set {
		// Goes through setEnabled rather than setting a field directly.
		this.fenralinButton.setEnabled(value);
	}}
	
	public virtual void Awake() {
		// The button is fetched before onAwake so that subclass code can use eventName and
		// isEnabled. The handler fields are still null during onAwake.
		this.fenralinButton = (FenralinButton) this.GetComponent(typeof(FenralinButton));
		this.onAwake();
		this.clickHandler = new Callable(this.onClick);
		this.downHandler = new Callable(this.onDown);
		this.upHandler = new Callable(this.onUp);
		this.enableHandler = new Callable(this.onEnabled);
		this.disableHandler = new Callable(this.onDisabled);
	}
	
	public virtual void hide() {
		Component[] rendererComps = this.GetComponentsInChildren(typeof(UnityEngine.Renderer));
		Component rendererComp;
		for( int index = 0, count = rendererComps.Length; index < count; ++index ) {
			rendererComp = rendererComps[index];
			rendererComp.gameObject.layer = 9;
		}
		this.gameObject.layer = 9;
	}
	
	/// <summary>
	/// Every object is set to layer 0, whatever layer it held before hide.
	/// </summary>
	public virtual void show() {
		Component[] rendererComps = this.GetComponentsInChildren(typeof(UnityEngine.Renderer));
		this.gameObject.layer = 0;
		Component rendererComp;
		for( int index = 0, count = rendererComps.Length; index < count; ++index ) {
			rendererComp = rendererComps[index];
			rendererComp.gameObject.layer = 0;
		}
	}
	
	public virtual void onAwake() {}
	
	public virtual void onEnabled() {}
	
	public virtual void onDisabled() {}
	
	public virtual void onClick() {}
	
	public virtual void onDown() {}
	
	public virtual void onUp() {}
}
