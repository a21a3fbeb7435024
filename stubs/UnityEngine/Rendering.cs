// Stand-in for the Unity engine's camera, renderers, textures, animation, audio and colliders
// (not Unity): nothing is drawn or heard; each keeps what it was told so a test can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine {
	/// <summary>A perspective camera looking straight down (-y) on the table; screen y runs along world z.</summary>
	public class Camera : Behaviour {
		public float farClipPlane = 1000, fieldOfView = 60;
		public TransparencySortMode transparencySortMode;
		public static Camera main {
			get { return Engine.Find(typeof(Camera)).Select(c => (Camera)c).FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		float HalfHeight(float depth) { return depth * Mathf.Tan(fieldOfView / 2 * Mathf.Deg2Rad); }

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float h = HalfHeight(p.z), w = h * pixelWidth / pixelHeight;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x / pixelWidth * 2 - 1) * w, c.y - p.z, c.z + (p.y / pixelHeight * 2 - 1) * h);
		}

		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			float depth = c.y - p.y, h = HalfHeight(depth), w = h * pixelWidth / pixelHeight;
			return new Vector3(((p.x - c.x) / w + 1) / 2 * pixelWidth, ((p.z - c.z) / h + 1) / 2 * pixelHeight, depth);
		}
	}

	public class Shader : Object { }
	public class AudioClip : Object { }

	public class Material : Object {
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Material() { }
		public Material(Material source) {
			if (source == null) return;
			name = source.name;
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
		}
		public void SetTexture(string property, Texture texture) { textures[property] = texture; }
		public Texture GetTexture(string property) { Texture t; textures.TryGetValue(property, out t); return t; }
		public void SetColor(string property, Color color) { colors[property] = color; }
		public Color GetColor(string property) { Color c; colors.TryGetValue(property, out c); return c; }
	}

	/// <summary>As in Unity, reading material gives this renderer its own copy of the shared one.</summary>
	public class Renderer : Component {
		Material shared;
		[NonSerialized] bool owned;
		public Material material {
			get {
				if (!owned) shared = new Material(shared);
				owned = true;
				return shared;
			}
			set { shared = value; owned = true; }
		}
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		byte[] png;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// The format and mip-chain arguments are ignored and only the size is kept.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		/// <summary>Reads a PNG's size; false when the bytes are not a PNG.</summary>
		public bool LoadImage(byte[] data) {
			// Only the signature letters and the IHDR size are read, and no pixels are ever
			// decoded. A JPEG, which Unity's LoadImage also decodes, returns false here.
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = BigEndian(data, 16);
			height = BigEndian(data, 20);
			png = data;
			return true;
		}

		/// <summary>The loaded PNG, or a blank PNG of the texture's size.</summary>
		public byte[] EncodeToPNG() {
			if (png != null) return png;
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true)) z.Write(new byte[(Math.Max(width, 1) * 3 + 1) * Math.Max(height, 1)]);
			MemoryStream file = new MemoryStream();
			file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(file, "IHDR", Bytes(Math.Max(width, 1)).Concat(Bytes(Math.Max(height, 1))).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
			Chunk(file, "IDAT", pixels.ToArray());
			Chunk(file, "IEND", new byte[0]);
			return file.ToArray();
		}

		static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
		static byte[] Bytes(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

		static void Chunk(Stream s, string type, byte[] data) {
			byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body) {
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			s.Write(Bytes(data.Length));
			s.Write(body);
			s.Write(Bytes((int)~crc));
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot is dropped, whereas a Unity sprite keeps it.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public class Animator : Behaviour {
		public float speed = 1;
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		/// <summary>The state last played.</summary>
		public string state { get; private set; }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public bool GetBool(string name) { bool v; bools.TryGetValue(name, out v); return v; }
		public void Play(string stateName, int layer = -1, float normalizedTime = 0) { state = stateName; }
	}

	public class AudioSource : Behaviour {
		float _volume = 1;
		public AudioClip clip;
		public float pitch = 1;
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public bool isPlaying { get; private set; }
		/// <summary>The clip last played as a one-shot.</summary>
		public AudioClip lastOneShot { get; private set; }
		/// <summary>
		/// isPlaying never falls back to false here, unlike Unity, where it does once the clip
		/// ends.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void PlayOneShot(AudioClip shot) { lastOneShot = shot; }
	}

	public class ParticleSystem : Component {
		public uint randomSeed;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }
}

namespace UnityEngine.Audio {
	public class AudioMixer : Object {
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// Any name is stored and true is returned; Unity returns false and keeps nothing for a
		/// name the mixer does not expose.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}
}
