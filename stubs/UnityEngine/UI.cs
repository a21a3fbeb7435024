// Stand-in for Unity's events and UI (not Unity): texts, images, buttons, toggles, input fields.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	public abstract class UnityEventBase {
		protected List<Delegate> calls = new List<Delegate>();
		internal UnityEventBase Copy() {
			UnityEventBase copy = (UnityEventBase)MemberwiseClone();
			copy.calls = new List<Delegate>(calls);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.RemoveAll(c => c.Equals(call)); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.RemoveAll(c => c.Equals(call)); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour {
		public bool IsDestroyed() { return !this; }
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Text : UIBehaviour {
		public string text;
	}

	public class Image : UIBehaviour {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Button : UIBehaviour {
		public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] bool canInteract = true;
		/// <summary>As in Unity, a destroyed button can't be set.</summary>
		public bool interactable {
			get { return canInteract; }
			set { if (destroyed) throw new MissingReferenceException(this); canInteract = value; }
		}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : UIBehaviour {
		public class ToggleEvent : UnityEvent<bool> { }
		bool on;
		public ToggleEvent onValueChanged = new ToggleEvent();
		/// <summary>A change fires onValueChanged.</summary>
		public bool isOn {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : UIBehaviour {
		/// <summary>
		/// Setting text fires no event here, while Unity's InputField raises onValueChanged when
		/// its text is set.
		/// </summary>
		public string text;
	}
}
