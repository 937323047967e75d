// Stand-in for Unity's SceneManager (Unity cannot run here). There are no scene files: loading a scene
// unloads the current scene's objects (all but DontDestroyOnLoad ones), makes the named scene active and
// raises sceneLoaded; the host's handler creates that scene's objects. The first active scene is "booting".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int m_index;
		internal string m_name;

		public string name { get { return m_name; } }
		public int buildIndex { get { return m_index; } }
		public int handle { get { return m_index; } }
		public bool isLoaded { get { return null != m_name; } }
		public bool IsValid() { return null != m_name; }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects()
		{
			int index = m_index;
			return EngineRegistry.Objects().Where(g => null == g.transform.parent && !g.m_dont_destroy && g.m_scene == index).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.m_index == b.m_index; }
		public static bool operator !=(Scene a, Scene b) { return a.m_index != b.m_index; }
		public override bool Equals(object o) { return o is Scene s && s == this; }
		public override int GetHashCode() { return m_index; }
	}

	public static class SceneManager
	{
		private static readonly List<string> ms_names = new List<string>();
		private static int ms_active;

		internal static int ActiveSceneIndex { get { return ms_active; } }

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static int sceneCount { get { return 1; } }

		internal static void Reset()
		{
			ms_names.Clear();
			ms_names.Add("booting");
			ms_active = 0;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}

		internal static Scene GetSceneAt(int index)
		{
			if (index < 0) return new Scene { m_index = -1, m_name = "DontDestroyOnLoad" };
			return new Scene { m_index = index, m_name = ms_names[index] };
		}
		public static Scene GetActiveScene() { return GetSceneAt(ms_active); }
		public static Scene GetSceneByName(string name)
		{
			return ms_names[ms_active] == name ? GetActiveScene() : new Scene { m_index = -2, m_name = null };
		}

		/// Loads at the start of the next frame, as Unity does.
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation(() => Load(sceneName, mode));
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return new AsyncOperation(() => Load(sceneName, mode)) { m_frames_left = 3 };
		}

		private static void Load(string sceneName, LoadSceneMode mode)
		{
			Scene old = GetActiveScene();
			if (mode == LoadSceneMode.Single) {
				foreach (GameObject g in EngineRegistry.Objects().Where(x => null == x.transform.parent && !x.m_dont_destroy).ToList()) g.DestroyNow();
				sceneUnloaded?.Invoke(old);
			}
			ms_names.Add(sceneName);
			ms_active = ms_names.Count - 1;
			Time.timeSinceLevelLoad = 0f;
			activeSceneChanged?.Invoke(old, GetActiveScene());
			sceneLoaded?.Invoke(GetActiveScene(), mode);
		}
	}
}
