// Stand-in for the Unity engine's services (not Unity): time, screen, platform, log, preferences,
// JSON and resources. The host sets what a device would report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		public static float time, deltaTime, timeScale = 1;
		public static int frameCount;
	}

	public static class Screen {
		public static int width = 1080, height = 1920;
		public static float dpi = 420;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public static class Input {
		public static Vector3 mousePosition;
	}

	public static class Application {
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
		/// <summary>
		/// Neither call reaches a browser or a page here; both only log, and ExternalCall drops its
		/// arguments.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void ExternalCall(string functionName, params object[] args) { Debug.Log("ExternalCall " + functionName); }
	}

	public static class Debug {
		public static void Log(object message) { Engine.log(Convert.ToString(message)); }
		public static void LogError(object message) { Engine.log("Error: " + message); }
		public static void LogException(Exception exception) { LogError(exception); }
	}

	public static class Caching {
		public static bool CleanCache() { return true; }
	}

	/// <summary>String and int preferences, kept in a file under persistentDataPath.</summary>
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		}
		static Store store;
		static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Store data {
			get {
				if (store == null) store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
				return store;
			}
		}

		internal static void Reload() { store = null; }
		public static void SetString(string key, string value) { data.strings[key] = value ?? string.Empty; }
		public static string GetString(string key, string defaultValue = "") {
			string value;
			return data.strings.TryGetValue(key, out value) ? value : defaultValue;
		}
		public static void SetInt(string key, int value) { data.ints[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) {
			int value;
			return data.ints.TryGetValue(key, out value) ? value : defaultValue;
		}
		public static bool HasKey(string key) { return data.strings.ContainsKey(key) || data.ints.ContainsKey(key); }
		public static void DeleteAll() { store = new Store(); }
		public static void Save() {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(file, JsonSerializer.Serialize(data));
		}
	}

	/// <summary>Public fields only; a key the text lacks keeps the field's initial value.</summary>
	public static class JsonUtility {
		/// <summary>
		/// Unlike Unity's JsonUtility, System.Text.Json also reads and writes public properties and
		/// skips private fields marked SerializeField.
		/// </summary>
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) {
			if (string.IsNullOrEmpty(json)) return default(T);
			try {
				return JsonSerializer.Deserialize<T>(json, options);
			} catch (JsonException ex) {
				throw new ArgumentException("JSON parse error: " + ex.Message);
			}
		}
		public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	/// <summary>Loads from the Resources folder beside the build, matching names without their extension.</summary>
	public static class Resources {
		public static Object Load(string path) {
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
			return file == null ? null : new TextAsset { name = name, text = File.ReadAllText(file) };
		}
	}

	public class WaitForSeconds {
		internal float until;
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	public class AsyncOperation {
		volatile bool done;
		public bool isDone { get { return done; } internal set { done = value; } }
		public virtual float progress { get { return isDone ? 1 : 0; } }
	}
}
