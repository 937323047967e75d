/*
 * Loads the editor scene and builds small stages cell by cell through StageEditor's press handler
 * and field setters. It then checks the Block objects ApplyModifiedProperties and Play create, and
 * what Return and Stop restore. The grid has 15 rows and 19 columns stored column-major, and the
 * helpers turn a row and column into an index or a world position. m_stage is only valid after
 * Boot, so every test calls Boot first.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CylaNo.Tests
{
	/// The stage editor. Play in the "editor" scene (its own GameSystem, the StageEditor and its camera),
	/// blocks placed and set through StageEditor's handlers, a test run played and stopped with the Return key.
	public class EditorTests : IDisposable
	{
		/// <summary>
		/// Reset returns the data string Boot hands to StartEditor, and Dispose resets again after
		/// the test.
		/// </summary>
		public EditorTests() { m_data = TestWorld.Reset(); }
		public void Dispose() { TestWorld.Reset(); }

		private readonly string m_data;
		/// <summary>
		/// Set by Boot; it stays null until Boot has run.
		/// </summary>
		private StageEditor m_stage;

		private void Boot()
		{
			// Waits at most 60 * 60 for IngameLoaded before the editor is fetched.
			Host.Scenes.StartEditor(TestWorld.ResourcesFolder, m_data);
			Assert.True(EngineLoop.RunUntil(() => Host.Scenes.IngameLoaded, 60 * 60), "the editor scene did not load");
			m_stage = Host.Scenes.Get<StageEditor>();
		}

		// the pick under the mouse with the key the editor reads held ( Space : the selected block, C : clear ).
		private void Press(Type.EBlock block, int row, int column, KeyCode key = KeyCode.Space)
		{
			// The block is chosen before the key goes down, because OnMousePressing reads both.
			// The key is released afterwards so the next press starts with no key held.
			m_stage.m_selected_block = block;
			Input.SetKey(key, true);
			m_stage.OnMousePressing(row, column);
			Input.SetKey(key, false);
		}

		/// <summary>
		/// Index is row + column * m_row_cnt, so with 15 rows cell (2, 3) is 2 + 45 = 47.
		/// </summary>
		private GridEditor Grid(int row, int column) { return m_stage.m_grid_editors[row + column * m_stage.m_row_cnt]; }
		/// <summary>
		/// Includes inactive children and returns null for an empty cell.
		/// </summary>
		private Block At(int row, int column) { return m_stage.m_grids[row + column * m_stage.m_row_cnt].GetComponentInChildren<Block>(true); }
		/// <summary>
		/// Cells are 2 units wide, with rows along z and columns up y. So (0, 0) is centred at (0,
		/// -18, -14) and (14, 18) at (0, 18, 14), and the grid spans z -15..15 and y -19..19.
		/// </summary>
		private Vector3 Center(int row, int column) { return new Vector3(0f, 2f * column - 19f + 1f, 2f * row - 15f + 1f); }

		[Fact]
		public void TheEditorPlacesBlocksAndPlaysAndStopsATestRun()
		{
			Boot();
			Assert.Equal("editor", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Equal("editor", GameSystem.Get().SelectedScene);

			// no spawn block yet: Return plays nothing.
			Host.Scenes.PressKey(KeyCode.Return);
			Assert.False(m_stage.m_playing);

			// Builds a floor in column 1 under rows 3 to 10, with the spawn one column above it at
			// (3, 2).
			for (int row = 3; row < 11; ++row) Press(Type.EBlock.Block_Normal_1, row, 1);
			Press(Type.EBlock.Block_Spawn, 3, 2);
			m_stage.m_spawn_dir = Type.EDirection.Right;
			// Pushes the editor cells into Blocks; the check pairs each non-empty editor cell with
			// its Block's type.
			m_stage.ApplyModifiedProperties();
			Assert.All(Enumerable.Range(0, m_stage.m_grids.Length).Where(i => Type.EBlock.Block_Empty != m_stage.m_grid_editors[i].m_block_type),
				i => Assert.Equal(m_stage.m_grid_editors[i].m_block_type, m_stage.m_grids[i].GetComponentInChildren<Block>(true).m_block_type));

			// Return: the player stands frozen on the spawn; Return again: the run starts.
			Host.Scenes.PressKey(KeyCode.Return);
			Player player = GameSystem.Get().Actor.Player;
			Assert.True(m_stage.m_playing && m_stage.m_ready);
			// The spawn cell's bottom is its centre y minus 1, so the player's feet sit 0.005
			// above it, shifted on x by the player depth.
			Assert.Equal(Center(3, 2) + new Vector3(Setting.m_player_depth, -0.995f, 0f), player.Transform.position);
			Assert.Equal(Type.EDirection.Right, player.LookAt);
			Assert.False(At(3, 2).gameObject.activeSelf);
			Input.SetKey(KeyCode.RightArrow, true);
			EngineLoop.Run(30);
			// While ready, the held arrow must not move the player, so z still equals the spawn
			// centre to 3 decimals.
			Assert.Equal(Center(3, 2).z, player.Transform.position.z, 3);

			Host.Scenes.PressKey(KeyCode.Return);
			Assert.False(m_stage.m_ready);
			EngineLoop.RunSeconds(0.5f);
			Input.SetKey(KeyCode.RightArrow, false);
			Assert.True(player.Transform.position.z > Center(4, 2).z);
			// The floor top is Center(3, 1).y + 1 = -16 + 1 = -15, the same as the spawn cell's
			// bottom.
			Assert.Equal(Center(3, 1).y + 1f, player.Transform.position.y, 2);
			// Play time counts only from the second Return, so half a second of running gives more
			// than 0.4.
			Assert.True(m_stage.m_play_time > 0.4f);

			// Return stops: the player goes back to its pool, the grid is the editor's again.
			Host.Scenes.PressKey(KeyCode.Return);
			Assert.False(m_stage.m_playing);
			Assert.Null(GameSystem.Get().Actor.Player);
			Assert.False(player.gameObject.activeSelf);
			Assert.True(At(3, 2).gameObject.activeSelf);
			// The floor block is back at its cell centre after the run.
			Assert.Equal(Center(3, 1), At(3, 1).Transform.position);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheRunTakesStarsAndPausesAtTheGoal()
		{
			Boot();
			for (int row = 3; row < 7; ++row) Press(Type.EBlock.Block_Normal_1, row, 1);
			Press(Type.EBlock.Block_Spawn, 3, 2);
			Press(Type.EBlock.Block_Star, 4, 2);
			Press(Type.EBlock.Block_Goal, 6, 2);
			Host.Scenes.PressKey(KeyCode.Return);
			// The first Return readies the run and the second one starts it.
			Host.Scenes.PressKey(KeyCode.Return);
			Player player = GameSystem.Get().Actor.Player;

			// run right through the star into the goal.
			Input.SetKey(KeyCode.RightArrow, true);
			// Reaching the goal sets m_pause, which must happen within 180 frames of running
			// right.
			Assert.True(EngineLoop.RunUntil(() => m_stage.m_pause, 180));
			Input.SetKey(KeyCode.RightArrow, false);
			Assert.False(At(4, 2).gameObject.activeSelf);
			float time = m_stage.m_play_time;
			EngineLoop.Run(30);
			// While paused, 30 more frames leave the play time unchanged.
			Assert.Equal(time, m_stage.m_play_time);

			// stop and play again: the star is back and the run goes on from the start.
			Host.Scenes.PressKey(KeyCode.Return);
			Assert.True(At(4, 2).gameObject.activeSelf);
			Host.Scenes.PressKey(KeyCode.Return);
			Host.Scenes.PressKey(KeyCode.Return);
			Assert.False(m_stage.m_pause);
			EngineLoop.Run(30);
			Assert.True(m_stage.m_play_time > 0.4f);
			GameSystem.OnGameEvent("PlayerDeadAnimBegin", player);
			// A dead-animation game event pauses the run the same way.
			Assert.True(m_stage.m_pause);
		}

		[Fact]
		public void ACellsBehavioursActOnlyInTheRunAndStopSetsTheCellBack()
		{
			Boot();
			Press(Type.EBlock.Block_Spawn, 1, 1);
			Press(Type.EBlock.Block_Normal_1, 4, 4);
			Press(Type.EBlock.Block_Trigger_1, 6, 1);
			Press(Type.EBlock.Block_Normal_1, 8, 4);
			// Gives the block at (4, 4) one waypoint that moves it Up once.
			Grid(4, 4).m_behaviours = new BlockBehaviour[] { new BlockBehaviourWaypoint { m_move = Type.EMove.Once, m_waypoint_num = 1, m_waypoints = new[] { Type.EDirection.Up } } };
			Grid(6, 1).m_material_id = 2;
			// 6 + 1 * 15 = 21 is the index of the trigger at (6, 1), so this bridge is switched by
			// that trigger.
			Grid(8, 4).m_trigger_id = 6 + 1 * 15;
			Grid(8, 4).m_behaviours = new BlockBehaviour[] { new BlockBehaviourSwitch() };
			m_stage.ApplyModifiedProperties();
			Block moving = At(4, 4), bridge = At(8, 4);
			// In the editor the bridge and its ghost sprite are both shown.
			Assert.True(bridge.GhostSprite.enabled && bridge.GetShow());

			Host.Scenes.PressKey(KeyCode.Return);
			EngineLoop.Run(30);
			Assert.Equal(Center(4, 4), moving.Transform.position);
			Assert.False(bridge.GetShow());
			// Readying the run hides the bridge and tints its ghost with the colour at index 1,
			// while the moving block stays at its centre.
			Assert.Equal(Block.m_switch_sprite_colors[1], bridge.GhostSprite.color);

			Host.Scenes.PressKey(KeyCode.Return);
			EngineLoop.Run(30);
			// Up raises y, so after the run starts the block climbs more than half a unit in 30
			// frames.
			Assert.True(moving.Transform.position.y > Center(4, 4).y + 0.5f);

			Host.Scenes.PressKey(KeyCode.Return);
			Assert.Equal(Center(4, 4), moving.Transform.position);
			Assert.True(bridge.GetShow() && bridge.GhostSprite.enabled);
			// Stop puts the same Block object back at its centre, with the bridge and ghost shown
			// again.
			Assert.Same(moving, At(4, 4));
		}

		[Fact]
		public void TheGridMapsPointsToCellsAndFillsItsBorderWithWalls()
		{
			Boot();

			// Cells are 2 units wide, so a point 0.9 up and 0.9 toward lower z from a centre still
			// maps to that cell.
			Assert.True(m_stage.GetBlockCoord(Center(4, 7) + new Vector3(0f, 0.9f, -0.9f), out int row, out int column));
			Assert.Equal((4, 7), (row, column));
			Assert.True(m_stage.GetBlockCoord(Center(14, 18), out row, out column));
			Assert.Equal((14, 18), (row, column));
			// z = 15.05 is past the grid's edge at 15, and y = -19.5 in the next check is below
			// its bottom at -19.
			Assert.False(m_stage.GetBlockCoord(new Vector3(0f, 0f, 15.05f), out row, out column));
			Assert.False(m_stage.GetBlockCoord(new Vector3(0f, -19.5f, 0f), out row, out column));
			// i % 15 is the row and i / 15 the column, the inverse of the index rule.
			for (int i = 0; i < m_stage.m_grids.Length; ++i)
				Assert.Equal(Center(i % 15, i / 15), m_stage.m_grids[i].transform.position);

			// the border is wall, the inside empty; without auto fill all is empty.
			Assert.Equal(2 * 15 + 2 * 19 - 4, m_stage.m_grid_editors.Count(g => Type.EBlock.Block_Wall == g.m_block_type));
			Assert.Equal(Type.EBlock.Block_Wall, Grid(14, 5).m_block_type);
			Assert.Equal(Type.EBlock.Block_Empty, Grid(1, 1).m_block_type);
			m_stage.ApplyModifiedProperties();
			// Applying creates a wall Block even at the corner cell (0, 18).
			Assert.Equal(Type.EBlock.Block_Wall, At(0, 18).m_block_type);
			m_stage.Initialize(false);
			Assert.All(m_stage.m_grid_editors, g => Assert.Equal(Type.EBlock.Block_Empty, g.m_block_type));
			Assert.Equal(15 * 19, m_stage.m_grids.Length);
			// Re-initialising keeps exactly one grid object per cell, 15 * 19 = 285.
			Assert.Equal(15 * 19, m_stage.transform.childCount);
		}

		[Fact]
		public void PressingACellPlacesReplacesOrClearsItsBlockByTheKeyHeld()
		{
			Boot();

			// no key: the cell is only selected.
			m_stage.m_selected_block = Type.EBlock.Block_Normal_1;
			m_stage.OnMousePressing(2, 3);
			Assert.Equal(2 + 3 * 15, m_stage.m_selected_index);
			// Without a held key the cell is selected as index 2 + 45 = 47, but no block is
			// placed.
			Assert.Null(At(2, 3));

			Press(Type.EBlock.Block_Fire, 2, 3);
			Block fire = At(2, 3);
			Assert.Equal(Type.EBlock.Block_Fire, Grid(2, 3).m_block_type);
			Assert.Equal(Center(2, 3), fire.Transform.position);
			Assert.Equal((2, 3), (fire.m_row_index, fire.m_column_index));
			// A fresh fire block has speed 0; only Play sets it from Setting.m_block_fire_speeds.
			Assert.Equal(0f, fire.FireTrigger.m_fire_speed);

			// the same block again keeps it and its settings; another block takes its place with fresh settings.
			Grid(2, 3).m_fire_speed = Type.ESpeed.Fast;
			Grid(2, 3).m_trigger_id = 7;
			Press(Type.EBlock.Block_Fire, 2, 3);
			Assert.Same(fire, At(2, 3));
			Assert.Equal(7, Grid(2, 3).m_trigger_id);
			Press(Type.EBlock.Block_Normal_1, 2, 3);
			Assert.Equal(Type.EBlock.Block_Normal_1, At(2, 3).m_block_type);
			// A different block resets the cell's trigger id to -1 and its fire speed to Normal.
			Assert.Equal((-1, Type.ESpeed.Normal), (Grid(2, 3).m_trigger_id, Grid(2, 3).m_fire_speed));
			Assert.False(fire.gameObject.activeSelf);
			// The replaced block is deactivated, leaving a single Block under the cell.
			Assert.Single(m_stage.m_grids[2 + 3 * 15].GetComponentsInChildren<Block>(true));

			// every kind is placed; the same block pressed with a number key held takes that material.
			foreach (Type.EBlock kind in Enum.GetValues<Type.EBlock>().Where(k => Type.EBlock.Block_Empty < k && k < Type.EBlock.Block_Count)) {
				Press(kind, 2, 3);
				Assert.Equal(kind, At(2, 3).m_block_type);
			}
			Input.SetKey(KeyCode.Alpha3, true);
			Press(Type.EBlock.Block_Zipline, 2, 3);
			Input.SetKey(KeyCode.Alpha3, false);
			Assert.Equal(3, Grid(2, 3).m_material_id);
			// Alpha3 sets material id 3, and the prefab's renderer then shares m_materials[3].
			Assert.Same(At(2, 3).Prefab.m_materials[3], At(2, 3).Prefab.GetComponent<Renderer>().sharedMaterial);

			// C clears the cell.
			Press(Type.EBlock.Block_Normal_1, 2, 3, KeyCode.C);
			Assert.Equal(Type.EBlock.Block_Empty, Grid(2, 3).m_block_type);
			Assert.Null(At(2, 3));
		}

		[Fact]
		public void ATestRunLinksPortalsAndTriggersAndStopUnlinksThem()
		{
			Boot();
			Press(Type.EBlock.Block_Spawn, 1, 1);
			Press(Type.EBlock.Block_Portal, 3, 1);
			Press(Type.EBlock.Block_Portal, 10, 5);
			Press(Type.EBlock.Block_Trigger_1, 5, 1);
			Press(Type.EBlock.Block_Normal_1, 6, 4);
			Press(Type.EBlock.Block_Normal_1, 7, 4);
			Press(Type.EBlock.Block_Normal_1, 8, 4);
			Press(Type.EBlock.Block_Zipline, 2, 6);
			Press(Type.EBlock.Block_Zipline, 4, 6);
			Press(Type.EBlock.Block_Fire, 9, 1);
			// Index 10 + 75 = 85 names the portal at (10, 5).
			Grid(3, 1).m_out_portal_id = 10 + 5 * 15;
			Grid(6, 4).m_trigger_id = 5 + 1 * 15;
			// Both the first and the second trigger id link to the trigger at 5 + 15 = 20.
			Grid(7, 4).m_trigger_id_2 = 5 + 1 * 15;
			Grid(8, 4).m_trigger_id = 6 + 4 * 15;				// not a trigger: no link
			Grid(2, 6).m_link_zipline_id = 7 + 9 * 15;
			Grid(4, 6).m_link_zipline_id = 4 + 6 * 15;			// itself: no line
			Grid(9, 1).m_fire_speed = Type.ESpeed.Fast;

			// Play is called directly here, not through Return.
			m_stage.Play();

			Assert.Same(At(10, 5), At(3, 1).PortalTrigger.m_portal);
			// The link goes one way only: the out portal gets no link back.
			Assert.Null(At(10, 5).PortalTrigger.m_portal);
			Assert.Equal(new[] { At(6, 4), At(7, 4) }, At(5, 1).BehaviourTrigger.m_targets);
			// a switch of an even material starts its targets with the run, an odd one holds them.
			Assert.True(At(6, 4).m_auto_start && At(8, 4).m_auto_start);
			// the bad links are reported by their cell.
			Assert.Equal(new[] { "block_trigger", "link_zipline_id" }, EngineLoop.Errors.Select(e => e.Contains("block_trigger.m_block_type") && e.EndsWith(" : " + (8 + 4 * 15)) ? "block_trigger" : e.Contains("m_link_zipline_id") && e.EndsWith(" : " + (4 + 6 * 15)) ? "link_zipline_id" : e));
			Assert.Equal(Setting.m_block_fire_speeds[(int)Type.ESpeed.Fast], At(9, 1).FireTrigger.m_fire_speed);

			m_stage.Stop();
			Grid(5, 1).m_material_id = 1;
			m_stage.Play();
			Assert.False(At(6, 4).m_auto_start);
			// A second Play links the same two targets without adding them twice.
			Assert.Equal(new[] { At(6, 4), At(7, 4) }, At(5, 1).BehaviourTrigger.m_targets);

			m_stage.Stop();
			Assert.Empty(At(5, 1).BehaviourTrigger.m_targets);
			// Stop empties the trigger's targets and clears the portal link.
			Assert.Null(At(3, 1).PortalTrigger.m_portal);
		}
	}
}
