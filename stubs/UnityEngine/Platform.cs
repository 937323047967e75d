// Stand-in for Unity's platform classes (Unity cannot run here): Debug prints with its level, Application
// records what it is asked (URLs, quit), PlayerPrefs keep their values in memory, Screen is 1080x1920 with
// the whole screen as safe area, Input reports nothing unless the host sets it, and the attributes the
// scripts carry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Debug
	{
		private static void Print(string level, object message)
		{
			if (EngineLoop.PrintLog) Console.WriteLine(level + message);
		}
		public static void Log(object message) { Print("", message); }
		public static void Log(object message, Object context) { Print("", message); }
		public static void LogFormat(string format, params object[] args) { Print("", string.Format(format, args)); }
		public static void LogWarning(object message) { Print("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Print("Warning: ", message); }
		public static void LogError(object message)
		{
			EngineLoop.Errors.Add(Convert.ToString(message));
			Print("Error: ", message);
		}
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception)
		{
			EngineLoop.Errors.Add(exception.ToString());
			Print("Exception: ", exception);
		}
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static bool isDebugBuild { get { return true; } }
	}

	public enum RuntimePlatform { WindowsEditor = 7, Android = 11, IPhonePlayer = 8, LinuxPlayer = 13 }

	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
		Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
		Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
		Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
		SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
		Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18,
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = "";
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		/// The device language (stand-in: the host or a test may set it).
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get; set; } = "1.0";
		public static string identifier { get; set; } = "com.cylano";
		public static string productName { get; set; } = "CylaNo";
		public static void OpenURL(string url) { EngineLoop.OpenedUrls.Add(url); Debug.Log("Application.OpenURL " + url); }
		public static void Quit() { EngineLoop.QuitRequested = true; Debug.Log("Application.Quit"); }
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> ms_values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { return ms_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { ms_values[key] = value; }
		public static float GetFloat(string key, float defaultValue = 0f) { return ms_values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static void SetFloat(string key, float value) { ms_values[key] = value; }
		public static string GetString(string key, string defaultValue = "") { return ms_values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) { ms_values[key] = value; }
		public static bool HasKey(string key) { return ms_values.ContainsKey(key); }
		public static void DeleteKey(string key) { ms_values.Remove(key); }
		public static void DeleteAll() { ms_values.Clear(); }
		public static void Save() { }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get { return 420f; } }
		public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
	}

	public static class SystemInfo
	{
		public static bool supportsVibration { get { return true; } }
		public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
		public static string deviceModel { get { return "stand-in"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, S = 115, W = 119,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Mouse0 = 323, Mouse1 = 324,
	}

	/// No input unless the host or a test sets it (SetKey, SetMouseButton, mousePosition).
	public static class Input
	{
		private static readonly HashSet<KeyCode> ms_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> ms_down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> ms_up = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }
		public static int touchCount { get { return 0; } }

		/// Stand-in only: presses or releases a key (mouse buttons are KeyCode.Mouse0 + n) for the next frame.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && ms_held.Add(key)) ms_down.Add(key);
			if (!pressed && ms_held.Remove(key)) ms_up.Add(key);
		}
		internal static void EndFrame() { ms_down.Clear(); ms_up.Clear(); mouseScrollDelta = Vector2.zero; }
		internal static void Reset() { ms_held.Clear(); EndFrame(); mousePosition = Vector3.zero; }

		public static bool GetKey(KeyCode key) { return ms_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return ms_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return ms_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
