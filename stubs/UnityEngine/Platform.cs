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
		public static void LogWarning(object message) { Print("Warning: ", message); }
		public static void LogError(object message)
		{
			EngineLoop.Errors.Add(Convert.ToString(message));
			Print("Error: ", message);
		}
	}

	public enum SystemLanguage
	{
		Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23,
		ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = "";
		/// The device language (stand-in: the host or a test may set it).
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static void OpenURL(string url) { EngineLoop.OpenedUrls.Add(url); Debug.Log("Application.OpenURL " + url); }
		public static void Quit() { EngineLoop.QuitRequested = true; Debug.Log("Application.Quit"); }
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> ms_values = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { return ms_values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { ms_values[key] = value; }
		internal static void Reset() { ms_values.Clear(); }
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
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
	}

	public static class SystemInfo
	{
		public static bool supportsVibration { get { return true; } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public enum KeyCode
	{
		Return = 13, Escape = 27, Space = 32,
		Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
		C = 99,
		RightArrow = 275, LeftArrow = 276,
		Mouse0 = 323,
	}

	/// No input unless the host or a test sets it (SetKey, SetMouseButton, mousePosition).
	public static class Input
	{
		private static readonly HashSet<KeyCode> ms_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> ms_down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> ms_up = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Vector2 mouseScrollDelta { get; set; }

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
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
