/*
 * Builds small stages from text rows, boots the game on them and checks how blocks are placed and
 * how the player meets each block kind. Play copies the shipped Resources into the test's data
 * folder and overwrites StageSet_1 with a binary stage written from the rows and any per-grid Grid
 * settings. It then boots the game and starts the player. At looks a placed block up by grid,
 * Behaviour reads the player's active behaviour name, and Run feeds one input per frame until a
 * condition holds. The constructor and Dispose each reset the world, so every test starts on a
 * fresh folder and fresh game statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// Stages (README "Stages"): StageSystem builds a stage the test writes, the player meets its blocks through
	/// ActorMovement and the block triggers, and block behaviours move the blocks.
	public class StageTests : IDisposable
	{
		/// <summary>
		/// Reset returns a new persistentDataPath folder for each test, and Play writes its
		/// Resources copy under it.
		/// </summary>
		public StageTests() { m_data = TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		/// <summary>
		/// The folder from Reset. Play needs it both as the root of the copied Resources and as the
		/// data folder it boots on.
		/// </summary>
		private readonly string m_data;
		private Player m_player;

		/// <summary>
		/// Maps each stage-row character to the block kind Play writes for it. '.' writes no block,
		/// and any other character not listed here makes Play throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<char, Type.EBlock> ms_blocks = new Dictionary<char, Type.EBlock> {
			{ 'W', Type.EBlock.Block_Wall }, { 'N', Type.EBlock.Block_Normal_1 }, { 'S', Type.EBlock.Block_Spawn },
			{ 'G', Type.EBlock.Block_Goal }, { 'R', Type.EBlock.Block_Result }, { '*', Type.EBlock.Block_Star },
			{ 'D', Type.EBlock.Block_Normal_Destroy_1 }, { 'F', Type.EBlock.Block_Fire },
			{ 'P', Type.EBlock.Block_Portal }, { 'Z', Type.EBlock.Block_Zipline }, { 'H', Type.EBlock.Block_Hang_1 },
			{ 'w', Type.EBlock.Block_Swing }, { 'T', Type.EBlock.Block_Trigger_1 }, { 'J', Type.EBlock.Block_Jump_1 },
		};

		// a grid's settings other than its block ( -1 : none )
		private class Grid
		{
			/// <summary>
			/// A Grid left at its defaults gives Play's plain record: material 0, destroy 0, Normal
			/// fire speed, swing speed 0 and no links.
			/// </summary>
			public int m_material;
			public float m_destroy;
			public Type.ESpeed m_fire_speed = Type.ESpeed.Normal;
			public float m_swing_speed;
			/// <summary>
			/// Each link holds the Index of the grid it points to, for example Index(2, 4) = 38, or
			/// -1 for no link.
			/// </summary>
			public int m_zipline = -1, m_portal = -1, m_trigger = -1;
			public Action<BinaryWriter> m_behaviour;	// kind and fields
		}

		/// <summary>
		/// z is the column across the 9-wide stage and y is the row counted up from the bottom, so
		/// Index(5, 2) = 5 + 18 = 23.
		/// </summary>
		private static int Index(int z, int y) { return z + y * 9; }
		/// <summary>
		/// Grids are 2 units apart on y and z, with grid (0, 0) centred at (0, -5, -8). For
		/// example, Center(1, 1) = (0, -3, -6) and Center(6, 4) = (0, 3, 4).
		/// </summary>
		private static Vector3 Center(int z, int y) { return new Vector3(0f, 2f * y - 5f, 2f * z - 8f); }
		/// <summary>
		/// Returns a writer for a waypoint behaviour record: the kind, the move mode, the float 1,
		/// then the point count and each point's direction.
		/// </summary>
		private static Action<BinaryWriter> Waypoint(Type.EMove move, params Type.EDirection[] points)
		{
			// The points array is captured here and written only when Play reaches the grid that
			// carries this behaviour.
			return w => {
				w.Write((int)Type.EBlockBehaviour.Waypoint); w.Write((int)move); w.Write(1f); w.Write(points.Length);
				foreach (Type.EDirection p in points) w.Write((int)p);
			};
		}

		// Writes a 9 x 6 stage ( one character a grid, top row first ) as the only stage of StageSet_1 in a copy
		// of the shipped Resources, boots the game, starts the stage and the player as PanelGamePlay.OnStart does.
		private void Play(string[] rows, Dictionary<(int, int), Grid> grids = null)
		{
			// The Resources copy lives under this test's own folder, so overwriting StageSet_1
			// leaves the shipped files alone.
			string res = Path.Combine(m_data, "Resources");
			// Every shipped file is copied at the same relative path so the game still finds
			// everything else it loads. File.Copy does not overwrite, and Play runs once on each
			// fresh folder.
			foreach (string file in Directory.GetFiles(TestWorld.ResourcesFolder, "*", SearchOption.AllDirectories)) {
				string to = Path.Combine(res, Path.GetRelativePath(TestWorld.ResourcesFolder, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			// File.Create truncates the StageSet_1 that was just copied, so the shipped stage is
			// replaced.
			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(res, "Script/Stage/StageSet_1.bytes")))) {
				List<(int, int, char)> cells = new List<(int, int, char)>();
				// Rows are read from the last string back, so y 0 is the bottom string. In the
				// first test, "WWWWWWWWW" at the end of the array becomes row 0.
				for (int y = 0; y < rows.Length; ++y)
					for (int z = 0; z < 9; ++z)
						if ('.' != rows[rows.Length - 1 - y][z]) cells.Add((z, y, rows[rows.Length - 1 - y][z]));
				// The header is the value 1, width 9, height rows.Length, the value 30, facing
				// Right, and then the number of cell records that follow.
				w.Write(1); w.Write(9); w.Write(rows.Length); w.Write(30); w.Write((int)Type.EDirection.Right); w.Write(cells.Count);
				foreach (var (z, y, ch) in cells) {
					// A grid with no entry in grids gets a default Grid, so tests list only the
					// grids they change.
					Grid g = (null != grids && grids.ContainsKey((z, y))) ? grids[(z, y)] : new Grid();
					// The field order and sizes must match the stage reader exactly. Constant
					// zeros and the trailing -1 fill fields these tests never set.
					w.Write(Index(z, y)); w.Write((int)ms_blocks[ch]); w.Write(g.m_material); w.Write(0);
					w.Write(g.m_destroy); w.Write((int)g.m_fire_speed); w.Write(0f); w.Write(g.m_swing_speed); w.Write(0f);
					w.Write(g.m_zipline); w.Write(g.m_portal); w.Write(g.m_trigger); w.Write(-1);
					// A flag of 1 tells the reader that a behaviour record follows, and the
					// behaviour then writes its own bytes.
					w.Write(null == g.m_behaviour ? 0 : 1);
					g.m_behaviour?.Invoke(w);
				}
			}
			// Boots on the copied Resources with this test's data folder, and fails if the game
			// scene is not loaded within 6000 frames.
			Host.Scenes.Start(res, m_data);
			Assert.True(EngineLoop.RunUntil(() => Host.Scenes.IngameLoaded, 6000));
			GameSystem.Get().IngameStart();
			m_player = GameSystem.Get().Actor.Player;
			GameProperty.Get().IsPlaying = true;
			// After this start, the tests move the player only through OnUserEvent calls.
			m_player.OnUserEvent(Type.EUserEvent.Fire, false);
		}

		/// <summary>
		/// At matches column z against m_row_index and row y against m_column_index. It returns
		/// null when no placed block is at that grid.
		/// </summary>
		private Block At(int z, int y) { return GameSystem.Get().Stage.ActivedBlocks.Find(b => b.m_row_index == z && b.m_column_index == y); }
		/// <summary>
		/// The behaviour's name string is what tests compare, for example "normal", "swing" or
		/// "fire_ready".
		/// </summary>
		private string Behaviour { get { return m_player.BehaviourController.ActivedBehaviour.Name; } }
		// runs frames with the input PanelGamePlay.Update gives the player each frame
		private bool Run(Type.EUserEvent input, Func<bool> until, int frames = 120)
		{
			// The condition is checked before the input is sent, so the frame on which it first
			// holds gets no input. Run returns false if the condition never holds within frames.
			return EngineLoop.RunUntil(() => { if (until()) return true; m_player.OnUserEvent(input, false); return false; }, frames);
		}

		[Fact]
		public void Stage_IsBuiltWhereStageSystemSays()
		{
			Play(new[] { "WWWWWWWWW",
			             "W.P.....W",
			             "W..F....W",
			             "WS.P.T.NW",
			             "WNNNNNNNW",
			             "WWWWWWWWW" }, new Dictionary<(int, int), Grid> {
				{ (3, 3), new Grid { m_fire_speed = Type.ESpeed.Fast } },
				{ (5, 2), new Grid { m_material = 1 } },
				{ (3, 2), new Grid { m_portal = Index(2, 4) } },
				{ (7, 2), new Grid { m_trigger = Index(5, 2) } },
			});

			// 39 is the count of non-'.' characters from the top row down: 9 + 3 + 3 + 6 + 9 + 9.
			Assert.Equal(39, GameSystem.Get().Stage.ActivedBlocks.Count);
			foreach (Block block in GameSystem.Get().Stage.ActivedBlocks)
				Assert.Equal(Center(block.m_row_index, block.m_column_index), block.Transform.position);
			// Grid (5, 2) is the 'T' in "WS.P.T.NW", and it keeps its kind even though its Grid
			// sets a material.
			Assert.Equal(Type.EBlock.Block_Trigger_1, At(5, 2).m_block_type);
			// (1, 2) is the 'S' spawn block. Its object is placed but inactive.
			Assert.False(At(1, 2).gameObject.activeSelf);
			Vector3 spawn = m_player.Transform.position;
			// x and y are rounded to 3 places before comparing, while z must equal Center(1, 2).z
			// of -6 exactly.
			Assert.Equal((Setting.m_player_depth, -1.995f, -6f), ((float)System.Math.Round(spawn.x, 3), (float)System.Math.Round(spawn.y, 3), spawn.z));
			Assert.Equal(Type.EDirection.Right, m_player.LookAt);
			// The portal at (3, 2) links to Index(2, 4), the top 'P'. That portal names no link,
			// so it gets none back and the link runs one way.
			Assert.Same(At(2, 4), At(3, 2).PortalTrigger.m_portal);
			Assert.Null(At(2, 4).PortalTrigger.m_portal);
			// The 'N' at (7, 2) names the trigger at (5, 2). So the trigger's targets hold that
			// block, and the block does not start by itself.
			Assert.Equal(new List<Block> { At(7, 2) }, At(5, 2).BehaviourTrigger.m_targets);
			Assert.False(At(7, 2).m_auto_start);
			// The Fast speed set on the 'F' at (3, 3) becomes the value at index Fast in
			// Setting.m_block_fire_speeds.
			Assert.Equal(Setting.m_block_fire_speeds[(int)Type.ESpeed.Fast], At(3, 3).FireTrigger.m_fire_speed);

			// unloaded, the stage's blocks go, the placed ones and those waiting in the pool.
			Transform blocks = GameSystem.Get().transform.Find("StageSystem");
			// After Unload, each child of StageSystem must have no children left.
			GameSystem.Get().Stage.Unload();
			for (int i = 0; i < blocks.childCount; ++i)
				Assert.Equal(0, blocks.GetChild(i).childCount);
		}

		[Fact]
		public void Player_LandsOnBlockAndStands()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W...N...W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" });

			// The 60 frames give the player time to fall from the spawn onto the floor below it.
			EngineLoop.Run(60);

			Assert.Equal("normal", Behaviour);
			// The player is parented to the block it stands on, here (1, 1) under the spawn.
			Assert.Same(At(1, 1).Transform, m_player.Transform.parent);
			Assert.InRange(m_player.Transform.position.y, -2f, -1.99f);

			// falling onto a block's edge, the player slides off it, but lands on it for that step.
			m_player.Transform.position = new Vector3(m_player.Transform.position.x, 2.5f, 1.3f);
			// Center(4, 3) is (0, 1, 0), so a player placed at y 2.5 and z 1.3 falls beside that
			// block's centre, towards its edge.
			EngineLoop.Frame();
			Assert.Equal(Type.EUserEvent.Air_Fall, m_player.Movement.LastAir);
			// The wait allows at most 30 frames for the player to come back to the ground.
			Assert.True(EngineLoop.RunUntil(() => Type.EUserEvent.Ground == m_player.Movement.LastAir, 30));
			// Staying above y 1.5, over the block's centre of y 1, shows it landed on the block
			// rather than dropping past it.
			Assert.True(m_player.Transform.position.y > 1.5f);
		}

		[Fact]
		public void FireBlock_HoldsThePlayerAndLaunchesIt()
		{
			// jumped off a swing into it, the player stays in the block until it fires.
			Play(new[] { "WWWWWWWWW", "W.......W", "W..w.F..W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" });
			// Grid (5, 3) is the 'F' in "W..w.F..W", to the right of the swing at (3, 3).
			Block fire = At(5, 3);

			Assert.True(Run(Type.EUserEvent.Right, () => "swing" == Behaviour));
			EngineLoop.Run(2);
			// The second Fire event takes the player off the swing towards the fire block.
			m_player.OnUserEvent(Type.EUserEvent.Fire, true);
			Assert.True(Run(Type.EUserEvent.Right, () => "fire_ready" == Behaviour));
			// Right is held for 30 more frames with no stop condition, to show the held player
			// does not move away.
			Run(Type.EUserEvent.Right, () => false, 30);
			// TriggerBlockFire.FireTrigger is the trigger currently holding the player, and it is
			// cleared once the block fires.
			Assert.Same(fire.FireTrigger, TriggerBlockFire.FireTrigger());
			Assert.Equal(fire.Transform.position.z, m_player.Transform.position.z, 3);

			// A Fire event while held makes the block fire, as the asserts after the six frames
			// show.
			m_player.OnUserEvent(Type.EUserEvent.Fire, true);
			EngineLoop.Run(6);

			Assert.Equal("fire", Behaviour);
			Assert.Null(TriggerBlockFire.FireTrigger());
			Assert.True(m_player.Transform.position.y > fire.Transform.position.y);
		}

		[Fact]
		public void Swing_CarriesThePlayerOnItsRope()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W..w....W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (3, 3), new Grid { m_swing_speed = 60f } } });
			Block swing = At(3, 3);

			Assert.True(Run(Type.EUserEvent.Right, () => "swing" == Behaviour));
			EngineLoop.Run(2);
			// Two frames after catching the rope, the z recorded here is the start point for the
			// movement check.
			float z = m_player.Transform.position.z;
			EngineLoop.Run(30);

			Assert.Same(swing.Transform, m_player.Transform.parent);
			// The third argument is the precision, so the z values must differ when rounded to one
			// decimal place.
			Assert.NotEqual(z, m_player.Transform.position.z, 1);
			// The player sits at the local point 2.2 below the swing's SubTransform, so it follows
			// the rope's turn and not only the block.
			Assert.Equal(swing.SubTransform.TransformPoint(new Vector3(0f, -2.2f, 0f)).z, m_player.Transform.position.z, 3);
		}

		[Fact]
		public void Hang_CarriesThePlayerWithItsBlock()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W..H....W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (3, 3), new Grid { m_behaviour = Waypoint(Type.EMove.PingPong, Type.EDirection.Right) } } });
			Block hang = At(3, 3);

			Assert.True(Run(Type.EUserEvent.Right, () => "hang" == Behaviour));
			EngineLoop.Run(2);
			float z = m_player.Transform.position.z;
			// Idle input lets only the block move the player for these 20 frames.
			Run(Type.EUserEvent.Idle, () => false, 20);

			Assert.NotEqual(z, m_player.Transform.position.z, 1);
			Assert.Equal(hang.Transform.position.z, m_player.Transform.position.z, 3);
			// The player hangs 2.2 below the block's y and at its z.
			Assert.Equal(hang.Transform.position.y - 2.2f, m_player.Transform.position.y, 3);
		}

		[Fact]
		public void Zipline_CarriesThePlayerToItsOtherEnd()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W.Z.....W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (2, 3), new Grid { m_zipline = Index(6, 4) } } });

			Assert.True(Run(Type.EUserEvent.Right, () => "zipline_a" == Behaviour));
			// The player stays in zipline_a until it reaches the far end.
			Assert.True(Run(Type.EUserEvent.Idle, () => "zipline_a" != Behaviour));

			Assert.Equal("zipline_fall", Behaviour);
			// Center(6, 4) is (0, 3, 4), so the player ends with z between 3.7 and 4 and y between
			// 0.5 and 0.8.
			Assert.InRange(m_player.Transform.position.z, Center(6, 4).z - 0.3f, Center(6, 4).z);
			Assert.InRange(m_player.Transform.position.y, Center(6, 4).y - 2.5f, Center(6, 4).y - 2.2f);
		}

		[Fact]
		public void Portal_MovesThePlayerToItsOtherPortal()
		{
			// bounced up into the portal from below, the player comes out standing at the other portal's height.
			Play(new[] { "WWWWWWWWW", "W.....P.W", "W..P..N.W", "WS......W", "WNNJNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (3, 3), new Grid { m_portal = Index(6, 4) } }, { (6, 4), new Grid { m_portal = Index(3, 3) } } });

			// z > 0 means the player has passed Center(4, y).z of 0, beyond the jump block under
			// the first portal.
			Assert.True(Run(Type.EUserEvent.Right, () => m_player.Transform.position.z > 0f));
			Run(Type.EUserEvent.Idle, () => false, 60);

			// lands on the block under the other portal, and is not sent back
			Assert.Equal("normal", Behaviour);
			// Center(6, 3) is (0, 1, 4), so the player is within one unit of it on z and stands at
			// y 2 to 2.01 on top of it.
			Assert.InRange(m_player.Transform.position.z, Center(6, 3).z - 1f, Center(6, 3).z + 1f);
			Assert.InRange(m_player.Transform.position.y, 2f, 2.01f);
		}

		[Fact]
		public void DestroyBlock_GoesAfterItsWaitTime()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W.......W", "WS......W", "WDNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (1, 1), new Grid { m_destroy = 0.5f } } });
			Block block = At(1, 1);

			// After 20 frames the block is still shown, and after 30 more it is gone.
			EngineLoop.Run(20);
			Assert.True(block.GetShow());
			EngineLoop.Run(30);

			Assert.False(block.GetShow());
			// -3.9 is below Center(1, 1).y of -3, so the player has dropped through where the
			// block was.
			Assert.True(Run(Type.EUserEvent.Idle, () => -3.9f > m_player.Transform.position.y));
		}

		[Fact]
		public void SwitchBlock_StartsItsTargets()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W....N..W", "WST.....W", "WNNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> {
				{ (2, 2), new Grid { m_material = 1 } },
				{ (5, 3), new Grid { m_trigger = Index(2, 2), m_behaviour = Waypoint(Type.EMove.Once, Type.EDirection.Up) } },
				{ (4, 1), new Grid { m_trigger = Index(2, 2), m_behaviour = w => { w.Write((int)Type.EBlockBehaviour.Switch); w.Write(false); } } },
			});
			Block moving = At(5, 3), bridge = At(4, 1);

			// Before the player reaches the trigger, the moving block stays at its centre and the
			// hidden block shows its ghost sprite in the first switch colour.
			EngineLoop.Run(2);
			Assert.Equal(Center(5, 3), moving.Transform.position);
			Assert.False(bridge.GetShow());
			Assert.True(bridge.GhostSprite.enabled);
			Assert.Equal(Block.m_switch_sprite_colors[0], bridge.GhostSprite.color);

			// Running right reaches the trigger at (2, 2), and that shows the bridge.
			Assert.True(Run(Type.EUserEvent.Right, () => bridge.GetShow()));
			EngineLoop.Run(30);
			// Started by the same trigger, the Up waypoint has lifted the block more than half a
			// unit above its centre.
			Assert.True(moving.Transform.position.y > Center(5, 3).y + 0.5f);
		}

		[Fact]
		public void StarAndGoal_RaiseTheirEvents()
		{
			// In "WS.*.GR.W", the star is at (3, 2), the goal at (5, 2) and a result block at (6,
			// 2).
			Play(new[] { "WWWWWWWWW", "W.......W", "W.......W", "WS.*.GR.W", "WNNNNNNNW", "WWWWWWWWW" });
			List<UnityEngine.Object> got = new List<UnityEngine.Object>();
			// Both handlers add to the same list, so it records the two events in the order they
			// are raised.
			GameSystem.AddGameEvent("TriggerStar", p => got.Add(p));
			GameSystem.AddGameEvent("TriggerGoal", p => got.Add(p));
			EngineLoop.RunSeconds(1.5f);
			Assert.True(At(5, 2).RootTransform.GetComponentInChildren<VfxPlayer>().gameObject.activeSelf);	// the goal's effect loops

			Assert.True(Run(Type.EUserEvent.Right, () => 2 == got.Count));

			// Each event passes its block, and the star is raised before the goal.
			Assert.Equal(new List<UnityEngine.Object> { At(3, 2), At(5, 2) }, got);
		}

		[Fact]
		public void WaypointBlock_MovesAlongItsPoints()
		{
			Play(new[] { "WWWWWWWWW", "W.......W", "W..N....W", "WS......W", "WNNNNNNNW", "WWWWWWWWW" },
				new Dictionary<(int, int), Grid> { { (3, 3), new Grid { m_behaviour = Waypoint(Type.EMove.Once, Type.EDirection.Right, Type.EDirection.Up) } } });
			Block block = At(3, 3);

			EngineLoop.Run(60);
			// After 60 frames the block is at column 4's z of 0, and after 120 frames it is at row
			// 4's y of 3.
			Assert.Equal(Center(4, 3).z, block.Transform.position.z, 1);
			EngineLoop.Run(60);
			Assert.Equal(Center(4, 4).y, block.Transform.position.y, 1);
			EngineLoop.Run(60);
			// After 180 frames the block rests exactly on Center(4, 4), which is (0, 3, 0),
			// because a Once path stops at its last point.
			Assert.Equal(Center(4, 4), block.Transform.position);
		}
	}
}
