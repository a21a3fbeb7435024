// Stand-in for the Unity engine's player loop (not Unity): the host (example/) builds a scene and
// runs frames through this class; messages are found by reflection as Unity finds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal int frame;
		internal bool done;
	}

	/// <summary>
	/// The host's side of the stand-in: scene loading, frames, input messages and the log.
	/// </summary>
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		static int deferAwake;
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Where Debug output goes; the host prints it.</summary>
		public static Action<string> log = Console.WriteLine;

		/// <summary>Destroys every object and starts a new session: time 0, preferences read again.</summary>
		public static void Reset() {
			foreach (GameObject g in objects.ToArray()) Kill(g);
			objects.Clear();
			destroyQueue.Clear();
			coroutines.Clear();
			Time.time = 0;
			Time.timeScale = 1;
			PlayerPrefs.Reload();
		}

		/// <summary>Builds a scene: Awake runs once the whole scene exists.</summary>
		public static void LoadScene(Action build) {
			deferAwake++;
			try { build(); } finally { deferAwake--; }
			foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToArray()) Awake(g);
		}

		/// <summary>Marks a hierarchy as a prefab: never found, updated or woken; Instantiate clones it.</summary>
		public static void MakeAsset(GameObject root) {
			foreach (GameObject g in root.Tree()) g.asset = true;
		}

		/// <summary>Sends a message (OnMouseDown, OnTriggerEnter...) to every script on the object.</summary>
		public static void Send(GameObject target, string message, object arg = null) {
			foreach (Component c in target.components.ToArray()) Call(c, message, arg);
		}

		/// <summary>One frame of dt seconds (scaled by Time.timeScale): Start, FixedUpdate, Update, coroutines, OnGUI, then destruction.</summary>
		public static void Frame(float dt) {
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			MonoBehaviour[] live = Live().OfType<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour b in live) {
				if (!b.started && Running(b)) {
					b.started = true;
					Call(b, "Start");
				}
			}
			foreach (string message in new[] { "FixedUpdate", "Update" })
				foreach (MonoBehaviour b in live) if (b.started && Running(b)) Call(b, message);
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) co.done = true;
				if (!co.done && co.frame != Time.frameCount && !Waiting(co.routine.Current)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour b in live) if (b.started && Running(b)) Call(b, "OnGUI");
			Object[] dead = destroyQueue.ToArray();
			destroyQueue.Clear();
			foreach (Object o in dead) Kill(o);
		}

		static bool Running(MonoBehaviour b) { return b.awoken && b.enabled && !b.destroyed && b.go.activeInHierarchy; }

		internal static IEnumerable<Component> Live() {
			return objects.Where(g => !g.asset && !g.destroyed).SelectMany(g => g.components.ToArray());
		}

		internal static IEnumerable<Component> Find(Type type) {
			return Live().Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
		}

		internal static void Awake(GameObject g) {
			if (deferAwake > 0 || g.asset || !g.activeInHierarchy) return;
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) {
				if (b.awoken) continue;
				b.awoken = true;
				Call(b, "Awake");
			}
			foreach (Transform child in g.transform.children.ToArray()) Awake(child.go);
		}

		/// <summary>Calls a message of the script, private or inherited, logging what it throws.</summary>
		internal static object Call(Component c, string message, object arg = null) {
			MethodInfo m;
			if (!messages.TryGetValue((c.GetType(), message), out m)) {
				for (Type t = c.GetType(); m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					m = t.GetMethod(message, Members);
				messages[(c.GetType(), message)] = m;
			}
			if (m == null || c.destroyed) return null;
			try {
				return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
			} catch (TargetInvocationException ex) {
				Debug.LogException(ex.InnerException);
				return null;
			}
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			Step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		static void Step(Coroutine co) {
			co.frame = Time.frameCount;
			try {
				co.done = !co.routine.MoveNext();
			} catch (Exception ex) {
				co.done = true;
				Debug.LogException(ex);
			}
		}

		static bool Waiting(object instruction) {
			if (instruction is WaitForSeconds) return Time.time < ((WaitForSeconds)instruction).until;
			if (instruction is AsyncOperation) return !((AsyncOperation)instruction).isDone;
			if (instruction is WWW) return !((WWW)instruction).isDone;
			if (instruction is Coroutine) return !((Coroutine)instruction).done;
			return false;
		}

		static void Kill(Object o) {
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null) {
				foreach (GameObject part in g.Tree().ToArray()) {
					foreach (Component component in part.components.ToArray()) Destroyed(component);
					part.destroyed = true;
					objects.Remove(part);
				}
				g.transform.SetParent(null, false);
			} else if (c != null) {
				Destroyed(c);
				c.go.components.Remove(c);
			}
			o.destroyed = true;
		}

		/// <summary>OnDestroy reaches a script that was awake, then the component counts as destroyed.</summary>
		static void Destroyed(Component c) {
			if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}

		/// <summary>
		/// Unity's Instantiate: the whole hierarchy with new script instances, public and
		/// [SerializeField] fields copied, references into the hierarchy pointed at the clones.
		/// </summary>
		internal static Object Clone(Object original) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy;
			deferAwake++;
			try {
				copy = CloneTree(source, null, map);
				foreach (KeyValuePair<Object, Object> pair in map.ToArray())
					if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			} finally {
				deferAwake--;
			}
			copy.name = source.name + "(Clone)";
			Awake(copy);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name) { tag = source.tag };
			copy.SetActive(source.activeSelf);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParent(parent, false);
			foreach (Component c in source.components.Where(c => !(c is Transform))) map[c] = copy.AddComponent(c.GetType());
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map) {
			for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Members)) {
					if (f.IsDefined(typeof(NonSerializedAttribute)) || !(engine || f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
					f.SetValue(copy, Remap(f.GetValue(source), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			Object obj = value as Object;
			if (!ReferenceEquals(obj, null)) return map.ContainsKey(obj) ? map[obj] : obj;
			if (value is UnityEventBase) return ((UnityEventBase)value).Copy();
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}
}
