/*
 * Scene-wide publish and subscribe by event name, with separate tables for no-argument listeners
 * and for listeners taking one object. Names are lowercased on every call, so matching ignores
 * case. The static methods reach the single scene instance through the lazy instance property.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Events;



public class USEventManager : MonoBehaviour
{
		/// <summary>
		/// A name in this table and the same name in eventDictionary1 are separate events, so a
		/// trigger reaches only the listeners registered through its own overload.
		/// </summary>
		private Dictionary<string, UnityEvent> eventDictionary;

		private Dictionary<string, SLEvent1> eventDictionary1;

		private static USEventManager eventManager;

		public static USEventManager instance {
				get {
						// Looked up in the scene on first use and then initialised; when none is
						// found, only an error is logged.
						if (!eventManager) {
								eventManager = FindObjectOfType (typeof(USEventManager)) as USEventManager;

								if (!eventManager) {
										Debug.LogError ("There needs to be one active USEventManager script on a GameObject in your scene.");
								} else {
										eventManager.Init ();
								}
						}

						return eventManager;
				}
		}

		void Init ()
		{
				// Both tables are created together, so checking one is enough.
				if (eventDictionary == null) {
						eventDictionary = new Dictionary<string, UnityEvent> ();
						eventDictionary1 = new Dictionary<string, SLEvent1> ();
				}
		}

		public static void StartListening (string eventName, UnityAction listener)
		{
				eventName = eventName.ToLower ();

				UnityEvent thisEvent = null;
				// The first listener for a name creates its event.
				if (instance.eventDictionary.TryGetValue (eventName, out thisEvent)) {
						thisEvent.AddListener (listener);
				} else {
						thisEvent = new UnityEvent ();
						thisEvent.AddListener (listener);
						instance.eventDictionary.Add (eventName, thisEvent);
				}
		}

		public static void StopListening (string eventName, UnityAction listener)
		{
				eventName = eventName.ToLower ();

				// With no resolved instance this returns without searching the scene.
				if (eventManager == null)
						return;
				UnityEvent thisEvent = null;
				if (instance.eventDictionary.TryGetValue (eventName, out thisEvent)) {
						thisEvent.RemoveListener (listener);
				}
		}

		public static void TriggerEvent (string eventName)
		{
				eventName = eventName.ToLower ();

				UnityEvent thisEvent = null;

				// A name with no listeners is ignored.
				if (instance.eventDictionary.TryGetValue (eventName, out thisEvent)) {
						thisEvent.Invoke ();
				}
		}


		public static void StartListening (string eventName, UnityAction<object> listener)
		{
				eventName = eventName.ToLower ();

				SLEvent1 thisEvent = null;
				if (instance.eventDictionary1.TryGetValue (eventName, out thisEvent)) {
						thisEvent.AddListener (listener);
				} else {
						thisEvent = new SLEvent1 ();
						thisEvent.AddListener (listener);
						instance.eventDictionary1.Add (eventName, thisEvent);
				}
		}

		public static void StopListening (string eventName, UnityAction<object> listener)
		{
				eventName = eventName.ToLower ();

				if (eventManager == null)
						return;
				SLEvent1 thisEvent = null;
				if (instance.eventDictionary1.TryGetValue (eventName, out thisEvent)) {
						thisEvent.RemoveListener (listener);
				}
		}

		public static void TriggerEvent (string eventName, object arg)
		{
				eventName = eventName.ToLower ();

				SLEvent1 thisEvent = null;

				if (instance.eventDictionary1.TryGetValue (eventName, out thisEvent)) {
						thisEvent.Invoke (arg);
				}
		}
}

/// <summary>
/// UnityEvent&lt;object&gt; subclass backing the one-argument table.
/// </summary>
public class SLEvent1 : UnityEvent<object>
{
}
