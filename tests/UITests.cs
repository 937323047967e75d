using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace CylaNo.Tests
{
	public class UITests : IDisposable
	{
		readonly ITestOutputHelper m_out;
		public UITests(ITestOutputHelper o) { m_out = o; TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		[Fact]
		public void Scratch()
		{
			TestWorld.Boot();
			PanelGamePlay gameplay = Host.Scenes.Get<PanelGamePlay>();
			UITrigger trigger = gameplay.GetComponent<UITrigger>();
			m_out.WriteLine("events " + trigger.m_enable_events.Count);
			if (trigger.m_enable_events.Count == 0) {
				foreach (var (d, a) in new (float, UnityEngine.Events.UnityAction)[] { (0.5f, gameplay.OnReady), (1.5f, gameplay.OnPreStart), (2f, gameplay.OnStart) }) {
					var ev = new DelayEvent { m_delay = d, m_event = new UnityEngine.Events.UnityEvent() };
					ev.m_event.AddListener(a);
					trigger.m_enable_events.Add(ev);
				}
			}
			Assert.True(EngineLoop.RunUntil(() => Host.Scenes.Get<PanelTitle>().isActiveAndEnabled && !PanelUILock.IsActived(), 600));
			Host.Scenes.Get<PanelTitle>().OnClick_Start();
			Assert.True(EngineLoop.RunUntil(() => !PanelUILock.IsActived(), 600));
			Host.Scenes.Get<PanelGameMode>().OnClick_Normal();
			Assert.True(EngineLoop.RunUntil(() => gameplay.isActiveAndEnabled, 600));
			float t0 = Time.unscaledTime;
			Assert.True(EngineLoop.RunUntil(() => GameProperty.Get().IsPlaying, 600));
			m_out.WriteLine("playing after " + (Time.unscaledTime - t0));
			Player player = GameSystem.Get().Actor.Player;
			m_out.WriteLine("pos " + player.Transform.position + " look " + player.LookAt + " beh " + player.BehaviourController.ActivedBehaviour.NameHash);
			EngineLoop.Run(30);
			m_out.WriteLine("pos " + player.Transform.position + " look " + player.LookAt);
			gameplay.m_trigger_right.OnPointerDown(new PointerEventData(null));
			EngineLoop.Run(30);
			m_out.WriteLine("R pos " + player.Transform.position + " look " + player.LookAt);
			gameplay.m_trigger_right.OnPointerUp(new PointerEventData(null));
			gameplay.m_trigger_left.OnPointerDown(new PointerEventData(null));
			EngineLoop.Run(30);
			m_out.WriteLine("L pos " + player.Transform.position + " look " + player.LookAt);
			foreach (string e in EngineLoop.Errors) m_out.WriteLine("ERR " + e);
		}
	}
}
