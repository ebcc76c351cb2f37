// Stand-in for the Unity engine (not the engine): logging, settings, PlayerPrefs, input, camera, art and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>When set, receives every message (type "Log", "Warning" or "Error") instead of the console.</summary>
		public static Action<string, string> LogHandler;

		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }

		private static void Write(string type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (LogHandler != null)
			{
				LogHandler(type, text);
			}
			else
			{
				Console.Out.WriteLine("[" + type + "] " + text);
			}
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork
	}

	/// <summary>Settings: each starts from an environment variable, else its default, and can be set.</summary>
	public static class Application
	{
		private static string s_dataPath = Env("GAME_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "data");

		/// <summary>GAME_DATA_PATH, default &lt;program folder&gt;/data; the folder is created when asked for.</summary>
		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(s_dataPath);
				return s_dataPath;
			}
			set { s_dataPath = value; }
		}

		/// <summary>GAME_APP_VERSION, default 1.0.0.</summary>
		public static string version { get; set; } = Env("GAME_APP_VERSION") ?? "1.0.0";

		/// <summary>GAME_OFFLINE=1 gives NotReachable, else ReachableViaLocalAreaNetwork.</summary>
		public static NetworkReachability internetReachability { get; set; } =
			Env("GAME_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;

		internal static string Env(string name)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}

	public static class SystemInfo
	{
		/// <summary>GAME_MEMORY_MB, default 4096.</summary>
		public static int systemMemorySize { get; set; } = int.TryParse(Application.Env("GAME_MEMORY_MB"), out int mb) ? mb : 4096;
	}

	/// <summary>Kept in PlayerPrefs.json in the data folder, written on every change; read again when the data folder changes.</summary>
	public static class PlayerPrefs
	{
		private static string s_loadedFrom;
		private static JObject s_values;

		private static JObject Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_loadedFrom != file)
				{
					s_loadedFrom = file;
					s_values = new JObject();
					try
					{
						if (File.Exists(file))
						{
							s_values = JObject.Parse(File.ReadAllText(file));
						}
					}
					catch (Exception e)
					{
						Debug.LogError("PlayerPrefs: can't read " + file + ": " + e.Message);
					}
				}
				return s_values;
			}
		}

		public static bool HasKey(string key) { return Values[key] != null; }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, JTokenType.Integer, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, JTokenType.Float, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, JTokenType.String, defaultValue); }

		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Values[key] = (double)value; Save(); }

		public static void Save()
		{
			JObject values = Values;
			File.WriteAllText(s_loadedFrom, values.ToString());
		}

		/// <summary>A key stored with another type reads as the default, as in Unity.</summary>
		private static T Get<T>(string key, JTokenType type, T defaultValue)
		{
			JToken token = Values[key];
			return token != null && token.Type == type ? token.ToObject<T>() : defaultValue;
		}
	}

	public enum TouchPhase
	{
		Began,
		Ended
	}

	public struct Touch
	{
		public TouchPhase phase { get; set; }
	}

	/// <summary>Set by the host; values stay until changed.</summary>
	public static class Input
	{
		private static Touch[] s_touches = new Touch[0];
		private static readonly bool[] s_mouseUp = new bool[3];

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < s_mouseUp.Length && s_mouseUp[button];
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		public static void SetMouseButtonUp(int button, bool up)
		{
			s_mouseUp[button] = up;
		}
	}

	/// <summary>Orthographic (5 units from the centre to the top) on a 1080 x 1920 pixel screen, looking along +z from its transform's position.</summary>
	public class Camera : Behaviour
	{
		private const float OrthographicSize = 5f;
		private const float PixelWidth = 1080f;
		private const float PixelHeight = 1920f;
		private const float Aspect = PixelWidth / PixelHeight;

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			Vector3 eye = transform.position;
			return new Vector3(eye.x + (viewport.x - 0.5f) * 2f * OrthographicSize * Aspect,
				eye.y + (viewport.y - 0.5f) * 2f * OrthographicSize,
				eye.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 eye = transform.position;
			return new Vector3((position.x - eye.x) / (2f * OrthographicSize * Aspect) + 0.5f,
				(position.y - eye.y) / (2f * OrthographicSize) + 0.5f,
				position.z - eye.z);
		}
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	/// <summary>Keeps its parameters (a trigger as a bool set to true); there is no state machine.</summary>
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
		private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

		public void SetInteger(string name, int value) { m_ints[name] = value; }
		public int GetInteger(string name) { return m_ints.TryGetValue(name, out int v) ? v : 0; }
		public void SetBool(string name, bool value) { m_bools[name] = value; }
		public void SetTrigger(string name) { m_bools[name] = true; }
	}

	public class AudioClip : Object
	{
	}

	public enum FilterMode
	{
		Bilinear
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		/// <summary>A blank texture (the size Unity gives a texture it could not load).</summary>
		private Texture2D() : this(8, 8)
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>The pivot is not kept (nothing reads it).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.name = texture != null ? texture.name : "";
			sprite.texture = texture;
			sprite.rect = rect;
			return sprite;
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite { get; set; }
	}

	/// <summary>Reads file: URLs at once (no network). A missing file sets error.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private byte[] m_bytes;

		public WWW(string url)
		{
			this.url = url;
			const string scheme = "file://";
			if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
			{
				error = "Unsupported URL (only file: URLs are read): " + url;
				return;
			}
			string path = Uri.UnescapeDataString(url.Substring(scheme.Length));
			if (path.Length == 0 || !File.Exists(path))
			{
				error = "File not found: " + path;
				return;
			}
			m_bytes = File.ReadAllBytes(path);
		}

		private readonly string url;
		public string error { get; private set; }

		public override bool keepWaiting
		{
			get { return false; }
		}

		public string text
		{
			get { return m_bytes == null ? "" : System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); }
		}

		/// <summary>A texture with the PNG's size (from its IHDR header); blank when the data is not a PNG.</summary>
		public Texture2D texture
		{
			get
			{
				byte[] b = m_bytes;
				bool png = b != null && b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G'
					&& b[12] == 'I' && b[13] == 'H' && b[14] == 'D' && b[15] == 'R';
				Texture2D tex = png ? new Texture2D(BigEndian(b, 16), BigEndian(b, 20)) : new Texture2D(8, 8);
				tex.name = Path.GetFileNameWithoutExtension(url ?? "");
				return tex;
			}
		}

		public void Dispose()
		{
			m_bytes = null;
		}

		private static int BigEndian(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}
	}
}
