// Stand-in for Unity's SceneManager (Unity cannot run here). There are no scene files: loading a scene
// unloads the current scene's objects (all but DontDestroyOnLoad ones), makes the named scene active and
// raises sceneLoaded; the host's handler creates that scene's objects. The first active scene is "booting".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		internal string m_name;

		public string name { get { return m_name; } }
	}

	public static class SceneManager
	{
		private static readonly List<string> ms_names = new List<string>();
		private static int ms_active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static void Reset()
		{
			ms_names.Clear();
			ms_names.Add("booting");
			ms_active = 0;
			sceneLoaded = null;
		}

		internal static Scene GetSceneAt(int index)
		{
			return new Scene { m_name = ms_names[index] };
		}
		public static Scene GetActiveScene() { return GetSceneAt(ms_active); }

		/// Loads at the start of the next frame, as Unity does.
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation(() => Load(sceneName, mode));
		}
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return new AsyncOperation(() => Load(sceneName, LoadSceneMode.Single)) { m_frames_left = 3 };
		}

		private static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) {
				foreach (GameObject g in EngineRegistry.Objects().Where(x => null == x.transform.parent && !x.m_dont_destroy).ToList()) g.DestroyNow();
			}
			ms_names.Add(sceneName);
			ms_active = ms_names.Count - 1;
			sceneLoaded?.Invoke(GetActiveScene(), mode);
		}
	}
}
