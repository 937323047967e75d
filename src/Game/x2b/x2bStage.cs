/*
 * Reads one stage from a binary stream: grid size, time limit and spawn direction, then a
 * count-prefixed list of non-empty grid cells, each followed by its own count-prefixed list of
 * behaviours. Load reads every field in a fixed order of Int32, Single and Boolean values, so the
 * byte layout has to match what wrote it exactly. For each behaviour entry, LoadBehaviour reads a
 * leading type tag and then only the fields of that type. Load appends to m_grids without clearing
 * it, so calling it twice on one object accumulates cells from both reads.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CylaNo
{
	// x2b : Script/Stage/StageSet_N.bytes ( StageSystem.Load : 스테이지 개수, 스테이지마다 x2bStage.Load )
	public class x2bStage
	{
		public int m_row_cnt = 0;												// 가로 그리드 개수
		public int m_column_cnt = 0;											// 세로 그리드 개수
		public int m_time_limit = 0;											// 타임어택 제한 시간 ( 초 )
		public Type.EDirection m_spawn_dir = Type.EDirection.Auto;				// 시작 방향
		public List<GridEditor> m_grids = new List<GridEditor>();				// 빈 칸이 아닌 그리드

		// id : 스테이지 순서 ( StageSystem 이 넣는 순서, 따로 두지 않는다 )
		public x2bStage(int id)
		{
		}

		public void Load(BinaryReader reader)
		{
			m_row_cnt = reader.ReadInt32();
			m_column_cnt = reader.ReadInt32();
			m_time_limit = reader.ReadInt32();
			m_spawn_dir = (Type.EDirection)reader.ReadInt32();

			// Number of cell records that follow; zero or a negative count reads no cells.
			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				GridEditor grid = new GridEditor();
				grid.m_index = reader.ReadInt32();
				grid.m_block_type = (Type.EBlock)reader.ReadInt32();
				grid.m_material_id = reader.ReadInt32();
				grid.m_back_prop = (Type.EProp)reader.ReadInt32();
				grid.m_destory_wait_time = reader.ReadSingle();
				grid.m_fire_speed = (Type.ESpeed)reader.ReadInt32();
				grid.m_swing_start = reader.ReadSingle();
				grid.m_swing_speed = reader.ReadSingle();
				grid.m_swing_wait_time = reader.ReadSingle();
				grid.m_link_zipline_id = reader.ReadInt32();
				grid.m_out_portal_id = reader.ReadInt32();
				grid.m_trigger_id = reader.ReadInt32();
				grid.m_trigger_id_2 = reader.ReadInt32();

				// A negative count makes the array allocation throw before anything is read for
				// this cell's behaviours.
				int behaviour_num = reader.ReadInt32();
				grid.m_behaviours = new BlockBehaviour[behaviour_num];
				for (int j = 0; j < behaviour_num; ++j) {
					grid.m_behaviours[j] = LoadBehaviour(reader);
				}

				// Appended, never cleared, so the list keeps cells from any earlier Load.
				m_grids.Add(grid);
			}
		}

		/// <summary>
		/// Reads a 4-byte type tag, then that type's payload in declaration order.
		/// </summary>
		private static BlockBehaviour LoadBehaviour(BinaryReader reader)
		{
			Type.EBlockBehaviour type = (Type.EBlockBehaviour)reader.ReadInt32();
			switch (type) {
				case Type.EBlockBehaviour.Direction: {
					BlockBehaviourDirection behaviour = new BlockBehaviourDirection();
					behaviour.m_direction = (Type.EDirection)reader.ReadInt32();
					return behaviour;
				}
				case Type.EBlockBehaviour.Rotation: {
					BlockBehaviourRotation behaviour = new BlockBehaviourRotation();
					behaviour.m_speed = reader.ReadSingle();
					return behaviour;
				}
				case Type.EBlockBehaviour.Revolution: {
					BlockBehaviourRevolution behaviour = new BlockBehaviourRevolution();
					behaviour.m_radius = reader.ReadSingle();
					behaviour.m_speed = reader.ReadSingle();
					behaviour.m_angle = reader.ReadSingle();
					return behaviour;
				}
				case Type.EBlockBehaviour.Waypoint: {
					BlockBehaviourWaypoint behaviour = new BlockBehaviourWaypoint();
					behaviour.m_move = (Type.EMove)reader.ReadInt32();
					behaviour.m_speed = reader.ReadSingle();
					behaviour.m_waypoint_num = reader.ReadInt32();
					// The stored count both sizes the array and drives the loop. For example,
					// count 3 is followed by three Int32 direction values.
					behaviour.m_waypoints = new Type.EDirection[behaviour.m_waypoint_num];
					for (int i = 0; i < behaviour.m_waypoint_num; ++i) {
						behaviour.m_waypoints[i] = (Type.EDirection)reader.ReadInt32();
					}
					return behaviour;
				}
				case Type.EBlockBehaviour.Blink: {
					BlockBehaviourBlink behaviour = new BlockBehaviourBlink();
					behaviour.m_show_time = reader.ReadSingle();
					behaviour.m_hide_time = reader.ReadSingle();
					behaviour.m_start_time = reader.ReadSingle();
					return behaviour;
				}
				case Type.EBlockBehaviour.Switch: {
					BlockBehaviourSwitch behaviour = new BlockBehaviourSwitch();
					// ReadBoolean consumes a single byte, unlike the 4-byte fields elsewhere.
					behaviour.m_show = reader.ReadBoolean();
					return behaviour;
				}
			}
			// A tag matching no case yields null and has consumed only the tag, so the cell's
			// array holds a null entry at that slot.
			return null;
		}
	}
}
