// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform, MonoBehaviour).
// Not Unity: a plain stand-in written for this project's scripts; Engine.cs runs it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object {
		[NonSerialized] internal bool destroyed;
		public virtual string name { get; set; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj) { Engine.destroyQueue.Add(obj); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
		public static Object FindObjectOfType(Type type) { return Engine.Find(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type) {
			Component[] found = Engine.Find(type).ToArray();
			Array result = Array.CreateInstance(type, found.Length);
			Array.Copy(found, result, found.Length);
			return (Object[])result;
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool asset;
		public string tag = "Untagged";
		public bool activeSelf { get; private set; }
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name = "New Game Object") {
			this.name = name;
			activeSelf = true;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			activeSelf = value;
			Engine.Awake(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			Engine.Awake(this);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		/// <summary>
		/// This includes every object in the tree, active or not, unlike Unity, whose
		/// GetComponentsInChildren without arguments skips components on inactive GameObjects.
		/// </summary>
		public T[] GetComponentsInChildren<T>() { return Tree().SelectMany(g => g.components.OfType<T>()).ToArray(); }
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		/// <summary>
		/// Inactive parents are searched too here, while Unity's GetComponentsInParent without
		/// arguments leaves out inactive GameObjects.
		/// </summary>
		public T[] GetComponentsInParent<T>() {
			List<T> found = new List<T>();
			for (Transform t = transform; t != null; t = t.parent) found.AddRange(t.gameObject.components.OfType<T>());
			return found.ToArray();
		}
		internal IEnumerable<GameObject> Tree() {
			yield return this;
			foreach (Transform child in transform.children.ToArray())
				foreach (GameObject g in child.gameObject.Tree()) yield return g;
		}

		/// <summary>
		/// Only an exact name is matched here; Unity's GameObject.Find also takes a path with
		/// slashes and walks down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			return Engine.objects.FirstOrDefault(g => g.name == name && !g.asset && g.activeInHierarchy);
		}
	}

	/// <summary>As in Unity, a destroyed component's object, transform and components can't be reached.</summary>
	public class MissingReferenceException : Exception {
		public MissingReferenceException(Object o) : base("The object of type '" + o.GetType().Name + "' has been destroyed but you are still trying to access it.") { }
	}

	public class Component : Object {
		[NonSerialized] internal GameObject go;
		GameObject live { get { if (destroyed) throw new MissingReferenceException(this); return go; } }
		public GameObject gameObject { get { return live; } }
		public Transform transform { get { return live.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public T GetComponent<T>() { return live.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return live.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return live.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return live.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>() { return live.GetComponentsInParent<T>(); }
		public bool CompareTag(string t) { return go.tag == t; }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			// Only destruction is checked here; Unity also refuses to start a coroutine while the
			// GameObject is inactive and logs an error instead.
			if (destroyed) throw new MissingReferenceException(this);
			return Engine.Start(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) {
			Coroutine co = StartCoroutine((IEnumerator)Engine.Call(this, methodName));
			co.methodName = methodName;
			return co;
		}
		/// <summary>Stops this script's coroutines that were started by the method's name.</summary>
		public void StopCoroutine(string methodName) { Engine.coroutines.ForEach(c => c.done |= c.owner == this && c.methodName == methodName); }
		public void StopAllCoroutines() { Engine.coroutines.ForEach(c => c.done |= c.owner == this); }
		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>
	/// Position only: the world position is the parent's plus the local one; rotation and scale are
	/// kept but do not move children.
	/// </summary>
	public class Transform : Component, IEnumerable {
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 eulerAngles;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		/// <summary>As in Unity, the hierarchy stays a tree: a parent under this transform is refused.</summary>
		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			for (Transform t = newParent; t != null; t = t.parentTransform)
				if (t == this) { Debug.LogError("Can't parent " + name + " under itself or its children"); return; }
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) position = world;
			Engine.Awake(go);
		}

		/// <summary>
		/// Only direct children are matched, by exact name; Unity's Transform.Find also accepts a
		/// slash-separated path to search deeper.
		/// </summary>
		public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName); }

		public void LookAt(Transform target) {
			Vector3 d = target.position - position;
			float flat = Mathf.Sqrt(d.x * d.x + d.z * d.z);
			eulerAngles = new Vector3(-Mathf.Atan2(d.y, flat) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}
}
