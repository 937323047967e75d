/*
 * Builds the playable stage from loaded stage data and manages the pool of Block objects it is
 * made from. Initialize has to run first, because it creates the per-type wait lists and holder
 * transforms. Load then fills those pools and reads all stage files into m_stages. IngameStart
 * takes a pooled or newly made block for each grid of the selected stage, wires trigger, portal,
 * zipline and behaviour links between them, and records trap blocks. Update then fires events on
 * those trap blocks at random intervals. ReleaseAll returns the active blocks to the pools, and
 * Unload destroys them all.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CylaNo;
using static CylaNo.Type;

namespace CylaNo
{
    public class StageSystem
    {
        // properties
        public int NumOfStage { get { return Setting.m_num_of_release_stage; } }
        /// <summary>
        /// Null until IngameStart succeeds and again after ReleaseAll.
        /// </summary>
        public x2bStage ActivedStage { get { return m_actived_stage; } }
        /// <summary>
        /// The second loop of IngameStart reads m_block_actived[i] as the block of grid i. This
        /// holds only when the list is empty when IngameStart begins, as it is after ReleaseAll.
        /// </summary>
        public List<Block> ActivedBlocks { get { return m_block_actived; } }

        //! event - end
        private void OnWorldChanged( UnityEngine.Object param )
        {
            // Re-applies each active block's current material and prop type; Initialize registers
            // this under the "OnWorldChanged" game event.
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                m_block_actived[i].Refresh( m_block_actived[i].MaterialID, m_block_actived[i].PropType );
            }
        }

        public void IngameStart()
        {
            // reset
            m_block_event_ids.Clear();
            m_block_event_index = 0;
            // The trap event timer restarts with the 1 s start delay and the event index restarts
            // at 0.
            m_block_event_tp.Init( m_event_start_delay );

            int selected_stage_id = GameProperty.Get().m_stage.Get();
            // An out-of-range selection is logged, and the method returns with nothing spawned and
            // m_actived_stage unchanged.
            if( 0 > selected_stage_id || selected_stage_id >= m_stages.Count )
            {
                Debug.LogError( "StageSystem.IngameStart ( 0 > selected_stage_id || selected_stage_id >= m_stages.Count ) : " + selected_stage_id );
                return;
            }
            // spawn stage block
            m_actived_stage = m_stages[ selected_stage_id ];
            // Half the stage extent, used to centre the grid on the origin, with rows along z and
            // columns along y. With grid size 1 and m_row_cnt 4, startup_x is 2, so row 0 lands at
            // z = -2 + 0 + 0.5 = -1.5 and row 3 at 1.5; cells are placed by their centres.
            float startup_x = Setting.m_grid_size * m_actived_stage.m_row_cnt * 0.5f;
            float startup_y = Setting.m_grid_size * m_actived_stage.m_column_cnt * 0.5f;
            for( int i=0;i<m_actived_stage.m_grids.Count;i++ )
            {
                GridEditor grid = m_actived_stage.m_grids[i];
                // grid추가 위치 계산.
                int row = grid.m_index % m_actived_stage.m_row_cnt;
                // m_index packs row + column * m_row_cnt, the same packing IsEmptyGrid uses; with
                // m_row_cnt 5, index 12 gives row 2 and column 2.
                int column = grid.m_index / m_actived_stage.m_row_cnt;
                Vector3 spawn_pos = Vector3.zero;
                spawn_pos.y = -startup_y + ( Setting.m_grid_size * column ) + ( Setting.m_grid_size * 0.5f );
                spawn_pos.z = -startup_x + ( Setting.m_grid_size * row ) + ( Setting.m_grid_size * 0.5f );
                // grid 생성.
                Block block = ActiveBlock( m_actived_stage.m_grids[i].m_block_type, spawn_pos );
                block.m_row_index = row;
                block.m_column_index = column;   
                block.Refresh( grid.m_material_id, grid.m_back_prop );
            }
            // initialize stage block
            for( int i=0;i<m_actived_stage.m_grids.Count;i++ )
            {
                GridEditor grid_editor = m_actived_stage.m_grids[i];
                // Matches grid i with the block that the first loop added in the same order.
                Block block = m_block_actived[i];
                // activate
                block.RootTransform.gameObject.SetActive( true );
                // The ghost sprite starts hidden and is turned on only by a Blink or Switch
                // behaviour further down.
                block.GhostSprite.enabled = false;
                // diff
                if( null != block.DestroyTrigger )
                {
                    block.DestroyTrigger.m_wait_time = grid_editor.m_destory_wait_time;
                }
                if( null != block.FireTrigger )
                {
                    // The grid's fire speed enum value is used as an index into
                    // Setting.m_block_fire_speeds.
                    block.FireTrigger.m_fire_speed = Setting.m_block_fire_speeds[ (int)grid_editor.m_fire_speed ];
                }
                if( null != block.SwingTrigger )
                {
                    block.SwingTrigger.Ready( grid_editor.m_swing_start, grid_editor.m_swing_speed, grid_editor.m_swing_wait_time );
                }
                if( null != block.ZiplineTrigger )
                {
                    // A zipline that links to itself, or to an index outside 0 to row count ×
                    // column count, is logged and left without Ready.
                    if( grid_editor.m_index == grid_editor.m_link_zipline_id ||
                        0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= ( m_actived_stage.m_row_cnt * m_actived_stage.m_column_cnt ) )
                    {
                        Debug.LogError( "StageSystem.IngameStart ( grid.m_index == grid.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= ( m_actived_stage.m_row_cnt * m_actived_stage.m_column_cnt ) : " + i );
                    }
                    else
                    {
                        Vector3 direction = Vector3.zero;
                        // The offset from this cell to the linked cell. With m_row_cnt 5, a block
                        // at row 1, column 0 linked to index 13 (row 3, column 2) gets y = 2 grids
                        // and z = 2 grids.
                        direction.y = Setting.m_grid_size * ( ( grid_editor.m_link_zipline_id / m_actived_stage.m_row_cnt ) - block.m_column_index );
                        direction.z = Setting.m_grid_size * ( ( grid_editor.m_link_zipline_id % m_actived_stage.m_row_cnt ) - block.m_row_index );
                        block.ZiplineTrigger.Ready( direction );
                    }
                }
                if( null != block.PortalTrigger )
                {
                    // Cleared first so a reused pooled block does not keep a portal from the
                    // previous stage.
                    block.PortalTrigger.m_portal = null;
                    if( 0 <= grid_editor.m_out_portal_id )
                    {
                        // m_out_portal_id is a grid index, which FindIndex turns into a list
                        // position; a negative id, or one that no grid has, leaves the portal
                        // null.
                        int portal_id = FindIndex( ref m_actived_stage, grid_editor.m_out_portal_id );
                        if( 0 <= portal_id )
                        {
                            Block block_portal = m_block_actived[portal_id];
                            if( null == block_portal || block_portal.m_block_type != EBlock.Block_Portal )
                            {
                                Debug.LogError( "StageSystem.IngameStart ( null == block_portal || block_portal.m_block_type != Type.EBlock.Block_Portal ) : " + i );
                            }
                            else
                            {
                                block.PortalTrigger.m_portal = block_portal;
                            }
                        }
                    }
                }
                // Remembers the Block_Trigger_1 this block is linked to, which colours a Switch
                // ghost sprite further down.
                Block block_trigger1 = null;
                // auto start
                block.m_auto_start = true;
                // trigger
                if( 0 <= grid_editor.m_trigger_id )
                {
                    // The first of two trigger slots, both handled the same way. The grid index
                    // becomes a list position, and a valid trigger block adds this block to its
                    // BehaviourTrigger targets.
                    int trigger_id = FindIndex( ref m_actived_stage, grid_editor.m_trigger_id );
                    if( 0 <= trigger_id )
                    {
                        Block block_trigger = m_block_actived[trigger_id];
                        // Only blocks from Block_Trigger_1 to Block_Trigger_5 in enum order that
                        // have a BehaviourTrigger are accepted; anything else is logged with the
                        // grid position i and skipped.
                        if( null == block_trigger || ( block_trigger.m_block_type < EBlock.Block_Trigger_1 || block_trigger.m_block_type > EBlock.Block_Trigger_5 ) )
                        {
                            Debug.LogError( "StageSystem.IngameStart ( null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5 ) : " + i );
                        }
                        else if( null == block_trigger.BehaviourTrigger )
                        {
                            Debug.LogError( "StageSystem.IngameStart ( null == block_trigger.BehaviourTrigger ) : " + i );
                        }
                        else
                        {
                            // auto start of behaviour
                            if( block_trigger.m_block_type != EBlock.Block_Trigger_1 || 1 == block_trigger.MaterialID % 2 )
                            {
                                // Auto start survives only when the linked trigger is
                                // Block_Trigger_1 with an even MaterialID. Any other trigger type,
                                // or an odd material such as 3, leaves the block waiting for its
                                // trigger.
                                block.m_auto_start = false;
                            }
                            // switch result
                            if( block_trigger.m_block_type == EBlock.Block_Trigger_1 )
                            {
                                block_trigger1 = block_trigger;
                            }
                            // trigger set
                            block_trigger.BehaviourTrigger.m_targets.Add( block );
                        }
                    }
                }
                if( 0 <= grid_editor.m_trigger_id_2 )
                {
                    int trigger_id = FindIndex( ref m_actived_stage, grid_editor.m_trigger_id_2 );
                    if( 0 <= trigger_id )
                    {
                        Block block_trigger = m_block_actived[trigger_id];
                        if( null == block_trigger || ( block_trigger.m_block_type < EBlock.Block_Trigger_1 || block_trigger.m_block_type > EBlock.Block_Trigger_5 ) )
                        {
                            Debug.LogError( "StageSystem.IngameStart ( null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5 ) : " + i );
                        }
                        else if( null == block_trigger.BehaviourTrigger )
                        {
                            Debug.LogError( "StageSystem.IngameStart ( null == block_trigger.BehaviourTrigger ) : " + i );
                        }
                        else
                        {
                            // auto start of behaviour
                            if( block_trigger.m_block_type != EBlock.Block_Trigger_1 || 1 == block_trigger.MaterialID % 2 )
                            {
                                block.m_auto_start = false;
                            }
                            // switch result
                            if( block_trigger.m_block_type == EBlock.Block_Trigger_1 )
                            {
                                // When both slots link to a Block_Trigger_1, this second one is
                                // the one that colours the Switch sprite.
                                block_trigger1 = block_trigger;
                            }
                            // tigger set
                            block_trigger.BehaviourTrigger.m_targets.Add( block );
                        }
                    }
                }
                // behaviour
                block.m_behaviours.Clear();
                // Behaviours are rebuilt from the grid data because pooled blocks keep their list
                // from the last stage; null entries are skipped and each behaviour gets this block
                // as its owner.
                for( int j=0;j<grid_editor.m_behaviours.Length;j++ )
                {
                    if( null == grid_editor.m_behaviours[j] )
                    {
                        continue;
                    }
                    block.m_behaviours.Add( grid_editor.m_behaviours[j] );
                    grid_editor.m_behaviours[j].SetOwner( block );
                    // ghost mode
                    if( grid_editor.m_behaviours[j].GetBehaviourType() == EBlockBehaviour.Blink || grid_editor.m_behaviours[j].GetBehaviourType() == EBlockBehaviour.Switch )
                    {
                        block.GhostSprite.enabled = true;
                        if( grid_editor.m_behaviours[j].GetBehaviourType() == EBlockBehaviour.Switch )
                        {
                            // Switch always turns off auto start, even when the trigger checks
                            // above kept it on. Its colour comes from the linked Trigger_1's
                            // MaterialID / 2, so material 5 picks entry 2; with no Trigger_1 it
                            // uses the blink colour.
                            block.m_auto_start = false;
                            if( null != block_trigger1 )
                            {
                                block.GhostSprite.color = Block.m_switch_sprite_colors[ block_trigger1.MaterialID / 2 ];
                            }
                            else
                            {
                                block.GhostSprite.color = Block.m_blink_sprite_color;
                            }
                        }
                        else
                        {
                            block.GhostSprite.color = Block.m_blink_sprite_color;
                        }
                    }
                }
                // setting
                block.Ready( false );
                // auto start
                if( block.m_auto_start )
                {
                    // Play runs only after Ready, and only for blocks still marked auto start.
                    block.Play();
                }
                // ghost mode
                if( block.m_block_type == EBlock.Block_Wall )
                {
                    // Walls are hidden only in letter-box mode. Trigger_2 to Trigger_4 and Result
                    // blocks always hide their visual root, and Spawn blocks turn off their whole
                    // object.
                    if( Setting.m_use_letter_box )
                    {
                        block.RootTransform.gameObject.SetActive( false );
                    }
                    block.GhostSprite.enabled = false;
                }
                else if( block.m_block_type == EBlock.Block_Trigger_2 || block.m_block_type == EBlock.Block_Trigger_3 || block.m_block_type == EBlock.Block_Trigger_4 )
                {
                    block.RootTransform.gameObject.SetActive( false );
                    block.GhostSprite.enabled = false;
                }
                else if( block.m_block_type == EBlock.Block_Spawn )
                {
                    // With the whole object off, FixedUpdate skips spawn blocks because it checks
                    // activeSelf, but GetSpawn still reads their positions.
                    block.gameObject.SetActive( false );
                }
                else if( block.m_block_type == EBlock.Block_Result )
                {
                    block.RootTransform.gameObject.SetActive( false );
                    block.GhostSprite.enabled = false;
                }

                // event setting
                if( block.m_block_type == EBlock.Block_Trap_1 || block.m_block_type == EBlock.Block_Trap_2 )
                {
                    // Stores the list position of each trap block; Update picks its event targets
                    // from these.
                    m_block_event_ids.Add( i );
                }
            }
            // goal block look
            SetGoalBlockLookAt();
            // shuffle block events
            ShuffleBlockEventOrder();
        }
        // block event control - start
        private void ShuffleBlockEventOrder()
        {
            // Reorders the trap positions in place by swapping each one with a randomly chosen
            // slot; the count stays the same and an empty list is left alone.
            for( int i=0;i<m_block_event_ids.Count;i++ )
            {
                int random_value = UnityEngine.Random.Range( 0, m_block_event_ids.Count );
                int a = m_block_event_ids[i];
                int b = m_block_event_ids[random_value];
                m_block_event_ids[i] = b;
                m_block_event_ids[random_value] = a;
            }
        }
        public void GetSpawn( out EDirection look, out Vector3 spawn_pos )
        {
            // When the stage says Auto, the direction is chosen from the parity of the wall-clock
            // millisecond: even gives Left and odd gives Right.
            look = m_actived_stage.m_spawn_dir;
            if( EDirection.Auto == look )
            {
                if( DateTime.Now.Millisecond % 2 == 0 )
                {
                    look = EDirection.Left;
                }
                else
                {
                    look = EDirection.Right;
                }
            }
            // cache
            spawn_pos = Vector3.zero;
            // A reused scratch list, cleared before and after use.
            m_vector3s_tmp.Clear();
            // get
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                if( m_block_actived[i].m_block_type == EBlock.Block_Spawn )
                {
                    m_vector3s_tmp.Add( m_block_actived[i].transform.position );
                }
            }
            // With no spawn block, spawn_pos stays at zero. Otherwise a random spawn block's
            // position is moved by m_player_depth on x and lowered by half a grid minus 0.005.
            // With grid size 1 that puts it 0.495 below the cell centre, just above the cell's
            // bottom.
            if( 1 <= m_vector3s_tmp.Count )
            {
                // select
                spawn_pos = m_vector3s_tmp[ UnityEngine.Random.Range( 0, m_vector3s_tmp.Count ) ];
                spawn_pos.x += Setting.m_player_depth;
                spawn_pos.y -= Setting.m_grid_size * 0.5f - 0.005f;
            }
            // clear
            m_vector3s_tmp.Clear();
        }
        /// <summary>
        /// Turns the goal block toward the result block only when exactly one result exists;
        /// several or no results, or equal z, fall back to a random side. When several goal blocks
        /// exist, the last one found is used.
        /// </summary>
        private void SetGoalBlockLookAt()
        {
            Block block_goal = null, block_result = null;
            int result_cnt = 0;
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                Block block = m_block_actived[i];
                if( block.m_block_type == EBlock.Block_Goal )
                {
                    block_goal = block;
                }
                else if( block.m_block_type == EBlock.Block_Result )
                {
                    ++result_cnt;
                    block_result = block;
                }
            }
            // set look at
            EDirection dir = EDirection.Auto;
            // A goal with smaller z than the result looks Right, and a larger z looks Left.
            if( 1 == result_cnt && null != block_goal )
            {
                // search goal position
                if( block_goal.Transform.position.z < block_result.Transform.position.z )
                {
                    dir = EDirection.Right;
                }
                else if( block_goal.Transform.position.z > block_result.Transform.position.z )
                {
                    dir = EDirection.Left;
                }
            }
            // random
            if( dir == EDirection.Auto )
            {
                if( DateTime.Now.Millisecond % 2 == 0 )
                {
                    dir = EDirection.Left;
                }
                else
                {
                    dir = EDirection.Right;
                }
            }
            if( null != block_goal )
            {
                block_goal.Prefab.LookAt( dir );
            }
        }
        public void GetResult( out EDirection look, out Vector3 result_pos, Vector3 actor_pos )
        {
            // Picks the result block nearest actor_pos; with no result block, result_pos stays
            // actor_pos. -1 means nothing has been found yet, and a tie keeps the earlier block
            // because only a strictly smaller distance replaces it.
            result_pos = actor_pos;
            float result_distance = -1.0f;
            Vector3 goal_pos = Vector3.zero;
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                if( m_block_actived[i].m_block_type == EBlock.Block_Result )
                {
                    float distance = Vector3.Distance( actor_pos, m_block_actived[i].transform.position );
                    if( 0.0f > result_distance || result_distance > distance )
                    {
                        result_distance = distance;
                        result_pos = m_block_actived[i].transform.position;
                    }
                }
                else if( m_block_actived[i].m_block_type == EBlock.Block_Goal )
                {
                    goal_pos = m_block_actived[i].transform.position;
                }
            }
            // The look points from the result position toward the goal along z. goal_pos stays
            // zero when there is no goal block, and equal z is decided by the millisecond parity.
            if( result_pos.z > goal_pos.z )
            {
                look = EDirection.Left;
            }
            else if( result_pos.z < goal_pos.z )
            {
                look = EDirection.Right;
            }
            else
            {
                if( DateTime.Now.Millisecond % 2 == 0 )
                {
                    look = EDirection.Left;
                }
                else
                {
                    look = EDirection.Right;
                }
            }
            // Uses the same drop of half a grid minus 0.005 as GetSpawn.
            result_pos.y -= Setting.m_grid_size * 0.5f - 0.005f;
        }
        public bool IsEmptyGrid( int row, int column )
        {
            if( null == m_actived_stage ) return true;
            // Packs the cell like IngameStart does; row 2, column 1 with m_row_cnt 5 looks up grid
            // index 7. The result is true when no stage is active or no grid has that index.
            return ( 0 > FindIndex( ref m_actived_stage, row + ( column * m_actived_stage.m_row_cnt ) ) );
        }
        /// <summary>
        /// Linear scan that returns the list position of the first grid with a matching m_index, or
        /// -1.
        /// </summary>
        private int FindIndex( ref x2bStage stage, int grid_index )
        {
            for( int i=0;i<stage.m_grids.Count;i++ )
            {
                if( grid_index == stage.m_grids[i].m_index )
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Reuses the first waiting block of that type and removes it from the wait list. When that
        /// pool is empty, it instantiates the prefab through the object pool, keeps it across scene
        /// loads and parents it under the per-type holder. Both paths add the block to
        /// m_block_actived. If the prefab is not found, null is returned and nothing is added.
        /// </summary>
        private Block ActiveBlock( EBlock block_type, Vector3 center )
        {
            Block block = null;
            // active
            if( 0 < m_block_wait_all[ (int)block_type ].Count  )
            {
                block = m_block_wait_all[ (int)block_type ][0];
                block.m_center = center;
                block.Transform.position = center;
                block.Transform.rotation = Quaternion.identity;
                if( null != block.SubTransform )
                {
                    block.SubTransform.rotation = Quaternion.identity;
                }
                block.gameObject.SetActive( true );
                m_block_actived.Add( block );
                m_block_wait_all[ (int)block_type ].RemoveAt( 0 );
            }
            else
            {
                // set name
                string block_name = block_type.ToString();
                // load
                string full_path = Setting.m_base_path_block + block_name;
                // The resource key is the hash of the lower-cased full path, worked out as in
                // LoadBlock.
                int type_hash = full_path.ToLower().GetHashCode();
                GameObject res = (GameObject)GameSystem.Get().ObjectPool.GetResource( full_path, type_hash );
                if( null != res )
                {
                    GameObject instance = GameObject.Instantiate( res );
                    GameObject.DontDestroyOnLoad( instance );
                    // check
                    if( !instance.activeSelf )
                    {
                        instance.SetActive( true );
                    }
                    // set transform
                    block = instance.GetComponent<Block>();
                    block.name = block_name;
                    block.m_center = center;
                    block.Transform.position = center;
                    block.Transform.rotation = Quaternion.identity;
                    if( null != block.SubTransform )
                    {
                        block.SubTransform.rotation = Quaternion.identity;
                    }
                    // move to root
                    block.Transform.SetParent( m_parent_block_tm[(int)block.m_block_type].transform );
                    m_block_actived.Add( block );
                }
            }
            return block;
        }
        //! loop event - update
        public void Update()
        {
            // Runs only while playing, before the goal is reached and while the player is alive,
            // and only when trap blocks exist.
            GameProperty data = GameProperty.Get();
            if( !data.IsPlaying || data.IsGoal || data.IsDead ) return;

            if( 0 < m_block_event_ids.Count )
            {
                if( false == m_block_event_tp.Update( Time.deltaTime ) )
                {
                    // The next interval is a random 2–10 s total split across the traps, so with 4
                    // traps it falls between 0.5 and 2.5 s. The index moves on before it is used
                    // and reshuffles after wrapping. The first event after IngameStart therefore
                    // goes to position 1, or with a single trap to position 0 after a reshuffle.
                    m_block_event_tp.Init( UnityEngine.Random.Range( m_event_loop_delay_min, m_event_loop_delay_max ) / m_block_event_ids.Count );
                    m_block_event_index++;
                    if( m_block_event_index >= m_block_event_ids.Count )
                    {
                        m_block_event_index = 0;
                        // reshuffle
                        ShuffleBlockEventOrder();
                    }
                    Block block = m_block_actived[ m_block_event_ids[ m_block_event_index ] ];
                    // A trap that is not shown just misses this turn, and the timer has already
                    // restarted.
                    if( true == block.GetShow() )
                    {
                        block.OnBlockEvent( true );
                    }
                }
            }
        }
        //! loop event - fixed update
        public void FixedUpdate()
        {
            GameProperty data = GameProperty.Get();
            if( !data.IsPlaying || data.IsGoal || data.IsDead ) return;

            float deltaTime = Time.fixedDeltaTime;
            // Steps each block whose own object is active with the fixed timestep, so spawn blocks
            // that were turned off are skipped.
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                Block block = m_block_actived[i];
                if( true == block.gameObject.activeSelf )
                {
                    block.OnFixedUpdate( deltaTime );
                }
            }
        }
        /// <summary>
        /// Returns every active block to its type's wait list. Each block is switched on first so
        /// Stop runs on an active object, then reset to the origin with no rotation and switched
        /// off. The trap event state goes back to the values IngameStart starts from.
        /// </summary>
        public void ReleaseAll()
        {
            m_actived_stage = null;
            // recycling
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                Block block = m_block_actived[i];
                // stop
                block.gameObject.SetActive( true );
                block.Stop();
                block.Transform.position = Vector3.zero;
                block.Transform.rotation = Quaternion.identity;
                if( null != block.SubTransform )
                {
                    block.SubTransform.rotation = Quaternion.identity;
                }
                block.gameObject.SetActive( false );
                m_block_wait_all[ (int)block.m_block_type ].Add( block );
            }
            m_block_actived.Clear();
            // event
            m_block_event_ids.Clear();
            m_block_event_index = 0;
            m_block_event_tp.Init( m_event_start_delay );
        }
        /// <summary>
        /// Has to run before Load or IngameStart. It registers the world-change handler and builds
        /// one wait list and one holder transform for each EBlock value, all indexed by the enum,
        /// under a persistent object parented to the game system.
        /// </summary>
        public void Initialize()
        {
            // event
            GameSystem.AddGameEvent( "OnWorldChanged", OnWorldChanged );
            m_parent = new GameObject( "StageSystem" );
            GameObject.DontDestroyOnLoad( m_parent );
            m_parent.transform.SetParent( GameSystem.Get().gameObject.transform );
            for( int i=0;i<(int)EBlock.Block_Count;i++ )
            {
                m_block_wait_all[i] = new List<Block>();
                GameObject block_type = new GameObject( ((EBlock)i).ToString() );
                block_type.transform.SetParent( m_parent.transform );
                m_parent_block_tm[i] = block_type.transform;
            }
        }
        //! load - async.
        public IEnumerator Load( x2bObjectPool x2b, Action done, Action progress_loading )
        {
            // Waits one frame when the game system's LoadingProgress flag is false.
            if( false == GameSystem.Get().LoadingProgress )
            {
                yield return null;
            }
            // block
            {
                int num_loading = 0;
                int loop = 0;
                // Keeps at most three LoadBlock coroutines running on the game system. When three
                // are running it yields a frame and retries the same entry. Each one that finishes
                // lowers the count and reports progress.
                while( loop < x2b.m_block.Count )
                {
                    if( 3 <= num_loading )
                    {
                        yield return null;
                        continue;
                    }
                    ++num_loading;
                    GameSystem.Get().StartCoroutine( LoadBlock( x2b.m_block[loop].m_path, x2b.m_block[loop].m_size, () => {
                        // decrease of number of loading resource
                        --num_loading;
                        if( null != progress_loading )
                        {
                            progress_loading();
                        }
                    } ) );
                    ++loop;
                }
                // Waits until every started block load has finished before reading stage files.
                while( 0 < num_loading )
                {
                    yield return null;
                }
            }
            // stage
            {
                for( int i=0;i<x2b.m_stage_file_num;i++ )
                {
                    // Stage files are numbered from 1, so an m_stage_file_num of 3 reads
                    // StageSet_1 to StageSet_3. A missing file is logged and skipped, and no
                    // progress is reported for it.
                    string stage_script_path = "Script/Stage/StageSet_" + ( i + 1 ).ToString();
                    TextAsset res = Resources.Load<TextAsset>( stage_script_path );
                    if( null == res )
                    {
                        Debug.LogError( "StageSystem.Load ( null == text ) : " + stage_script_path );
                        continue; // skip
                    }
                    MemoryStream stream = new MemoryStream( res.bytes );
                    BinaryReader reader = new BinaryReader( stream );
                    // Each file starts with an Int32 stage count followed by that many stages.
                    // Each stage is constructed with the current m_stages count, a running number
                    // across all files. One frame is yielded per file.
                    int stage_num = reader.ReadInt32();
                    for( int j=0;j<stage_num;j++ )
                    {
                        x2bStage new_stage = new x2bStage( m_stages.Count );
                        new_stage.Load( reader );
                        m_stages.Add( new_stage );
                    }
                    reader.Close();
                    reader = null;
                    stream.Close();
                    stream = null;
                    if( null != progress_loading )
                    {
                        progress_loading();
                    }
                    yield return null;
                }
            }
            if( null != done )
            {
                done();
            }
            // Caps the released stage count at the number of stages loaded; this runs after done
            // has been called.
            if( Setting.m_num_of_release_stage > m_stages.Count )
            {
                Setting.m_num_of_release_stage = m_stages.Count;
            }
        }
        /// <summary>
        /// Instantiates size copies of the prefab, one per frame, and keeps each across scene
        /// loads. Each copy is switched off and filed under the block's own m_block_type, read from
        /// the component rather than from the file name. If the prefab is missing nothing is
        /// created, but done still runs.
        /// </summary>
        public IEnumerator LoadBlock( string file, int size, Action done )
        {
            // get resource
            string full_path = Setting.m_base_path_block + file;
            int type_hash = full_path.ToLower().GetHashCode();
            GameObject res = (GameObject)GameSystem.Get().ObjectPool.GetResource( full_path, type_hash );
            // load
            {
                if( null != res )
                {
                    for( int i=0;i<size;i++ )
                    {
                        GameObject instance = GameObject.Instantiate( res );
                        GameObject.DontDestroyOnLoad( instance );
                        // check
                        if( !instance.activeSelf )
                        {
                            instance.SetActive( true );
                        }
                        // to wait
                        Block block = instance.GetComponent<Block>();
                        block.name = file;
                        // set parent
                        block.transform.SetParent( m_parent_block_tm[(int)block.m_block_type].transform );
                        // to wait
                        m_block_wait_all[ (int)block.m_block_type ].Add( block );
                        instance.SetActive( false );
                        yield return null;
                    }
                }
            }
            // done
            if( null != done )
            {
                done();
            }
        }
        public IEnumerator UnloadAsync()
        {
            Unload();
            yield return null;
        }
        /// <summary>
        /// Removes the world-change handler, clears the stage data and destroys every active and
        /// waiting block at once. The per-type lists and holder transforms are kept but left empty.
        /// </summary>
        public void Unload()
        {
            // event
            GameSystem.RemoveGameEvent( "OnWorldChanged", OnWorldChanged );
            // release - stage
            m_stages.Clear();
            // release - actived & block
            for( int i=0;i<m_block_actived.Count;i++ )
            {
                GameObject.DestroyImmediate( m_block_actived[i].gameObject );
            }
            m_block_actived.Clear();
            // release - block
            for( int block_type=0;block_type<(int)EBlock.Block_Count;block_type++ )
            {
                List<Block> block_wait = m_block_wait_all[block_type];
                for( int i=0;i<block_wait.Count;i++ )
                {
                    GameObject.DestroyImmediate( block_wait[i].gameObject );
                }
                block_wait.Clear();
            }
        }
        //! members
        private Transform[] m_parent_block_tm = new Transform[ (int)EBlock.Block_Count ];
        //* stage
        private List<x2bStage> m_stages = new List<x2bStage>();
        //* block
        private List<Block>[] m_block_wait_all = new List<Block>[(int)EBlock.Block_Count];
        private List<Block> m_block_actived = new List<Block>();
        //* loop event
        private List<int> m_block_event_ids = new List<int>();
        /// <summary>
        /// Event timing values in seconds, given to the event timer, which advances by
        /// Time.deltaTime.
        /// </summary>
        private const float m_event_start_delay = 1.0f;
        private const float m_event_loop_delay_min = 2.0f;
        private const float m_event_loop_delay_max = 10.0f;
        private TimeProgress m_block_event_tp = new TimeProgress();
        private int m_block_event_index = 0;
        //* temp
        private List<Vector3> m_vector3s_tmp = new List<Vector3>();
        //* game
        private GameObject m_parent;
        /// <summary>
        /// The stage chosen by IngameStart, whose row count and grids drive all the index
        /// calculations above.
        /// </summary>
        private x2bStage m_actived_stage = null;
    }
}
