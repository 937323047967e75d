/*
 * Checks the binary table loaders. One test writes a behaviour table into a Resources root of its
 * own and fires its operations on a hand-built player, and another boots the shipped tables and
 * reads pooled counts, localized text and a behaviour's summon. Save creates the folders and
 * writes one file through a BinaryWriter. Op writes the header every behaviour operation starts
 * with, and Vec writes three floats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// The x2b tables (README "Data tables"): each loader reads a table the test writes; the shipped ones load at boot.
	public class TableTests : IDisposable
	{
		public TableTests() { TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		// A Resources folder of the test's own, holding only what the test writes.
		private static void UseOwnResources()
		{
			// Each call points Resources at a new empty folder, so only files written by Save are
			// found.
			Resources.RootFolder = Path.Combine(Path.GetTempPath(), "cylano-tests", Guid.NewGuid().ToString("N"), "Resources");
		}

		private static void Save(string path, Action<BinaryWriter> write)
		{
			string file = Path.Combine(Resources.RootFolder, path);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (BinaryWriter w = new BinaryWriter(File.Create(file))) {
				write(w);
			}
		}

		/// <summary>
		/// The kind is written as a length-prefixed string, followed by its fire time and a Once
		/// play mode.
		/// </summary>
		private static void Op(BinaryWriter w, string kind, float fire_time)
		{
			w.Write(kind);
			w.Write(fire_time);
			w.Write((int)Type.EPlayMode.Once);
		}

		private static void Vec(BinaryWriter w, float x, float y, float z)
		{
			w.Write(x); w.Write(y); w.Write(z);
		}

		[Fact]
		public void BehaviourTable_EveryKindLoadsAndFiresOnTheActor()
		{
			UseOwnResources();
			// the kinds that need the game's systems fire late (never here); time_scale and mesh_hide come last,
			// so a misread field anywhere before them shows in what they do.
			Save("Script/Behaviour/Player_1.bytes", w => {
				// One behaviour, "dead", with 8 operations. The first six fire at 100 and never
				// run within this test.
				w.Write(1);
				w.Write("dead");
				w.Write(8);
				Op(w, "actor_summon", 100f); w.Write((int)Type.EActor.Player_2); Vec(w, 0f, 0f, -1.5f); w.Write("");
				Op(w, "camera_shake", 100f); w.Write("shake"); w.Write(0.3f); Vec(w, 1f, 1f, 0f);
				Op(w, "mesh_vfx", 100f); w.Write(-1); w.Write(true);
				Op(w, "sfx", 100f); w.Write("fire"); w.Write("Head"); w.Write(true);
				Op(w, "vfx", 100f); w.Write("goal"); Vec(w, 0f, 1f, 0f); w.Write("Head"); w.Write(false);
				Op(w, "vibration", 100f); w.Write(0.2f);
				// time_scale sets 0.5 for 0.2 seconds, and mesh_hide hides the mesh for 0.3
				// seconds. Both fire at time 0.
				Op(w, "time_scale", 0f); w.Write(0.5f); w.Write(0.2f);
				Op(w, "mesh_hide", 0f); w.Write(0.3f);
			});

			GameObject go = new GameObject("Player_1");
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<Rigidbody>();
			GameObject body = new GameObject("Body");
			body.transform.SetParent(go.transform);
			body.AddComponent<Animation>();
			Renderer renderer = body.AddComponent<SkinnedMeshRenderer>();
			new GameObject("Head").transform.SetParent(go.transform);
			Player actor = go.AddComponent<Player>();
			// The type decides which table is read, here Player_1.bytes.
			actor.m_type = Type.EActor.Player_1;

			ActorBehaviour dead = new ActorBehaviour("dead");
			dead.Initialize(actor, new Dictionary<Type.EUserEvent, BehaviourTrans>());
			BehaviourLoader.Load(new Dictionary<string, ActorBehaviour> { { "dead", dead } }, "Script/Behaviour", actor.m_type.ToString());

			// Changing to "dead" fires the time-0 operations at once: the time scale drops to 0.5
			// and the renderer is hidden.
			actor.BehaviourController.Change(dead);
			Assert.Equal(0.5f, Time.timeScale);
			Assert.False(renderer.enabled);

			// At 0.25 seconds the 0.2 time-scale span is over and the scale is back to 1, while
			// the 0.3 hide still holds.
			dead.OnFixedUpdate(0.25f);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(renderer.enabled);

			// At 0.35 seconds in total the hide has ended and the renderer shows again.
			dead.OnFixedUpdate(0.1f);
			Assert.True(renderer.enabled);
		}
			/// <summary>
			/// Counts the children of a system named by the lowercased path's hash, the name pooled
			/// objects are given.
			/// </summary>
			private static int Pooled(string system, string path)
		{
			Transform parent = GameSystem.Get().transform.Find(system);
			string name = path.ToLower().GetHashCode().ToString();
			int count = 0;
			for (int i = 0; i < parent.childCount; ++i) {
				if (name == parent.GetChild(i).name) ++count;
			}
			return count;
		}

		[Fact]
		public void ShippedTables_LoadAtBoot()
		{
			TestWorld.Boot();

			// Preload: pooled as its sizes say
			Assert.Equal(4, Pooled("EffectSystem", "Vfx/run"));
			Assert.Equal(3, Pooled("SoundSystem", "Sfx/jump"));

			// L10N: one id in two languages, and their fonts
			Assert.Equal("Ready", GameSystem.Get().L10n.GetText(SystemLanguage.English, LocalTextKey.Ready));
			Assert.Equal("준비", GameSystem.Get().L10n.GetText(SystemLanguage.Korean, LocalTextKey.Ready));
			Assert.Equal("NotoSans", GameSystem.Get().L10n.GetFont(SystemLanguage.English).name);
			Assert.Equal("NotoSansKR", GameSystem.Get().L10n.GetFont(SystemLanguage.Korean).name);

			// Behaviour: Player_16's table makes its goal summon Player_1
			Actor actor = GameSystem.Get().Actor.GetActor(Type.EActor.Player_16);
			Actor summoned = null;
			actor.Delegate_OnActorSummoned = s => summoned = s;
			// Summoned from z 6, Player_1 appears at (0, 4, 4.5), 1.5 less on z.
			actor.Transform.position = new Vector3(0f, 4f, 6f);
			actor.gameObject.SetActive(true);
			actor.OnUserEvent(Type.EUserEvent.Fire, true);
			actor.OnUserEvent(Type.EUserEvent.Goal, true);
			// One second lets the goal behaviour reach its summon.
			EngineLoop.RunSeconds(1f);

			Assert.Equal(Type.EActor.Player_1, summoned.m_type);
			Assert.True(summoned.gameObject.activeInHierarchy);
			Assert.Equal(new Vector3(0f, 4f, 4.5f), summoned.Transform.position);
		}
	}
}
