/*
 * Runs an inspector-set UnityEvent whenever the named no-argument event fires, from Awake until
 * the object is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class USEventAware : MonoBehaviour
{
	public string eventName;
	public UnityEvent action;

	void Awake(){
		USEventManager.StartListening (eventName, OnEvent);
	}

	void OnDestroy(){
		USEventManager.StopListening (eventName, OnEvent);
	}

	void OnEvent(){
		action.Invoke ();
	}
}
