using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylaNo.Tests
{
	/// Each test class starts from a fresh engine and a fresh game: the game keeps static singletons.
	public static class TestWorld
	{
		/// <summary>
		/// The Resources folder beside the test binaries, holding the shipped data.
		/// </summary>
		public static string ResourcesFolder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		/// A fresh engine (no objects, a new persistentDataPath folder) and fresh statics of the game; returns that folder.
		public static string Reset()
		{
			// A new folder per reset, so saved data never carries over between tests.
			string data = Path.Combine(Path.GetTempPath(), "cylano-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			EngineLoop.PrintLog = false;
			// English is fixed, so text and fonts do not follow the machine's language.
			Application.systemLanguage = SystemLanguage.English;
			EngineLoop.Reset(ResourcesFolder, data);
			ResetStatics(typeof(GameSystem).Assembly);
			// The SDK's statics are reset too: they outlive a test just as the game's do.
			ResetStatics(typeof(com.apptutti.sdk.ApptuttiSDK).Assembly);
			return data;
		}

		/// Boots the game as the host does (booting, loading and game scenes) and returns once "IngameSceneLoaded"
		/// has been raised and the UI lock is off; the persistentDataPath folder may be given to restart on saved data.
		public static void Boot(string data = null)
		{
			if (null == data) data = Reset();
			else {
				EngineLoop.PrintLog = false;
				ResetStatics(typeof(GameSystem).Assembly);
			}
			Host.Scenes.Start(ResourcesFolder, data);
			// Bounded waits: a scene that never loads fails the assert instead of hanging the run.
			Assert.True(EngineLoop.RunUntil(() => Host.Scenes.IngameLoaded, 60 * 60), "the game scene did not load");
			Assert.True(EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 60 * 10), "the UI stayed locked");
		}

		private static readonly Dictionary<FieldInfo, object> ms_initial = new Dictionary<FieldInfo, object>();
		private static readonly HashSet<Assembly> ms_snapped = new HashSet<Assembly>();

		/// Sets the statics of an assembly's classes back to what their initializers gave: the runtime runs an
		/// initializer once, so the first call keeps a copy of what they gave and each call hands out a new copy.
		public static void ResetStatics(Assembly assembly)
		{
			// Literals have no storage to set and init-only fields are left alone; open generic
			// types are skipped, as their statics cannot be read.
			var fields = assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
			// First call per assembly: every class constructor runs before the snapshot, so each
			// field holds its initializer's value.
			if (ms_snapped.Add(assembly)) {
				foreach (System.Type type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
					RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				// The snapshot is a deep copy, so play that changes the live objects never changes
				// it.
				foreach (FieldInfo f in fields) ms_initial[f] = Copy(f.GetValue(null), new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			}
			// Each field gets its own copy with its own seen map: two statics sharing one object
			// get separate copies.
			foreach (FieldInfo f in fields) f.SetValue(null, Copy(ms_initial[f], new Dictionary<object, object>(ReferenceEqualityComparer.Instance)));
		}

		private static object Copy(object v, Dictionary<object, object> seen)
		{
			// Strings, delegates, reflection members, engine objects, primitives and enums are
			// shared, not copied.
			if (null == v || v is string || v is Delegate || v is MemberInfo || v is UnityEngine.Object || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			// Keyed by reference identity, so cycles end and an object met twice within one value
			// stays one copy.
			if (seen.TryGetValue(v, out object done)) return done;
			System.Type t = v.GetType();
			if (v is Array a) {
				Array n = (Array)a.Clone();
				// Recorded before the elements are copied, so an element pointing back at the
				// array gets the copy.
				seen[v] = n;
				for (int i = 0; i < a.Length; ++i) n.SetValue(Copy(a.GetValue(i), seen), i);
				return n;
			}
			// No constructor runs; every instance field, through each base type, is copied one by
			// one, DeclaredOnly so each level's private fields are reached once.
			object c = RuntimeHelpers.GetUninitializedObject(t);
			seen[v] = c;
			for (System.Type b = t; null != b; b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(c, Copy(f.GetValue(v), seen));
			return c;
		}
	}
}
