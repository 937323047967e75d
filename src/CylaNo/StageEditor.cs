/*
 * Runs an in-scene stage editor on a grid of cells, and lets the same scene play the stage.
 * Initialize builds two parallel arrays: one GridEditor data record and one empty GameObject per
 * cell, indexed as row + column * m_row_cnt, with rows laid along z and columns along y. Mouse
 * painting (GetBlockCoord and OnMousePressing) and inspector edits (ApplyModifiedProperties) keep
 * one pooled Block under each cell object in step with its record. The Return key moves through
 * editing, a frozen ready state, live play and back to editing. Play wires triggers, portals,
 * ziplines and behaviours from the records into the blocks and spawns the player; Stop undoes the
 * links and resyncs, while GameSystem events hide collected stars and pause play on goal or death.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CylaNo
{
    /// <summary>
    /// As a MonoBehaviour, Unity calls Awake, OnDestroy, Update, FixedUpdate, OnDrawGizmos and
    /// OnGUI on it, and its public fields are serialized with the scene unless marked otherwise.
    /// </summary>
    public class StageEditor : MonoBehaviour
    {
        /// <summary>
        /// NonSerialized keeps Unity from saving or showing this public field, so it starts at 0
        /// whenever the component is loaded.
        /// </summary>
        [System.NonSerialized]
        public int m_time_limit;                                       // 제한 시간

        public int m_inspector_detail = 1;

        /// <summary>
        /// Read only by OnDrawGizmos. When false, the red cell lines are skipped, but the portal,
        /// trigger and waypoint lines are still drawn.
        /// </summary>
        public bool m_draw_grid = true;                                     // 그리드 표시 여부
        /// <summary>
        /// Read only by OnGUI. When false, the play-time label still shows but the per-cell index
        /// labels are skipped.
        /// </summary>
        public bool m_draw_index = true;                                    // 인덱스 표시 여부

        public int m_max_stage_cnt = 1;                                     // 스테이지 개수
        public int m_working_stage_id = 1;                                  // 작업중인 스테이지 번호

        /// <summary>
        /// Rows count cells along the local z axis and columns along y. A change takes effect only
        /// when Initialize rebuilds the arrays, because every index is computed as row + column *
        /// m_row_cnt. With the defaults of 15 by 19 there are 285 cells, indices 0 to 284.
        /// </summary>
        public int m_row_cnt = 15;                                          // 그리드 행 개수
        public int m_column_cnt = 19;                                       // 그리드 열 개수

        /// <summary>
        /// Block type painted by OnMousePressing while Space is held.
        /// </summary>
        public Type.EBlock m_selected_block = Type.EBlock.Block_Normal_1;   // 선택된 블럭
        /// <summary>
        /// Index of the last cell pressed, or -1 after Initialize; OnGUI draws that cell's label
        /// larger. It is set on every press, even when no paint key is held.
        /// </summary>
        public int m_selected_index = -1;                                   // 선택된 그리드 번호

        /// <summary>
        /// Facing given to the player's LookAt when Play spawns it.
        /// </summary>
        public Type.EDirection m_spawn_dir;  

        /// <summary>
        /// Parallel to m_grids. Entry i holds the saved settings for cell i, and m_grids[i] holds
        /// the scene object whose Block child shows them. Initialize replaces both arrays together,
        /// and every loop here indexes m_grids with the length of this array, so the two must keep
        /// the same length.
        /// </summary>
        public GridEditor[] m_grid_editors;
        public GameObject[] m_grids;
        /// <summary>
        /// Used only by OnGUI, to project cell centres to screen positions for the index labels; it
        /// must carry a Camera component.
        /// </summary>
        public StageEditorCamera m_camera;

        /// <summary>
        /// m_playing is true from Play until Stop. m_ready is true from Play until the next Return
        /// press releases the player. m_pause is set by the goal and death events. Player input in
        /// Update and block ticks in FixedUpdate run only when playing, not ready and not paused.
        /// </summary>
        public bool m_playing;
        public bool m_ready;
        public bool m_pause;
        /// <summary>
        /// Seconds of running play, reset by Play and Stop and shown by OnGUI truncated to whole
        /// seconds.
        /// </summary>
        public float m_play_time;

        /// <summary>
        /// Handlers are registered before Initialize builds the grid. OnDestroy removes the same
        /// five by name and delegate, so GameSystem keeps no handler of a destroyed editor.
        /// </summary>
        void Awake()
        {
            GameSystem.AddGameEvent("OnWorldChanged", OnWorldChanged);
            GameSystem.AddGameEvent("TriggerStar", OnTriggerStar);
            GameSystem.AddGameEvent("TriggerGoal", OnTriggerGoal);
            GameSystem.AddGameEvent("PlayerDeadAnimBegin", OnPlayerDeadAnimBegin);
            GameSystem.AddGameEvent("IngameSceneLoaded", OnIngameSceneLoaded);

            // Whatever m_grid_editors holds at this point is replaced by a fresh grid with walled
            // borders.
            Initialize();
        }

        void OnDestroy()
        {
            GameSystem.RemoveGameEvent("OnWorldChanged", OnWorldChanged);
            GameSystem.RemoveGameEvent("TriggerStar", OnTriggerStar);
            GameSystem.RemoveGameEvent("TriggerGoal", OnTriggerGoal);
            GameSystem.RemoveGameEvent("PlayerDeadAnimBegin", OnPlayerDeadAnimBegin);
            GameSystem.RemoveGameEvent("IngameSceneLoaded", OnIngameSceneLoaded);
        }

        /// <summary>
        /// Return cycles through three steps. From editing, it calls Play when any cell is a spawn
        /// cell and freezes the player, leaving m_ready true. The next press clears m_ready,
        /// switches the player to its default behaviour and turns Fire off. The press after that
        /// finds m_playing still true and calls Stop. With no spawn cell, a press from editing does
        /// nothing.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (true == m_ready)
                {
                    m_ready = false;

                    // The player can be null before any spawn has happened, so every use is
                    // guarded.
                    if (null != GameSystem.Get().Actor.Player)
                    {
                        GameSystem.Get().Actor.Player.BehaviourController.Change(GameSystem.Get().Actor.Player.BehaviourController.DefaultBehaviour);
                        GameSystem.Get().Actor.Player.OnUserEvent(Type.EUserEvent.Fire, false);
                    }
                }
                else if (true == m_playing)
                {
                    Stop();
                }
                else
                {
                    // Play also returns early when there is no spawn cell; this scan keeps Freeze
                    // from being sent when nothing was started.
                    for (int i = 0; i < m_grid_editors.Length; ++i)
                    {
                        if (Type.EBlock.Block_Spawn == m_grid_editors[i].m_block_type)
                        {
                            Play();

                            if (null != GameSystem.Get().Actor.Player)
                            {
                                GameSystem.Get().Actor.Player.OnUserEvent(Type.EUserEvent.Freeze, true);
                            }

                            break;
                        }
                    }
                }
            }

            // Read after the Return handling, so a player that Play assigned this frame is already
            // seen here.
            Player player = GameSystem.Get().Actor.Player;

            // While editing, ready or paused, the player is sent Idle every frame, so no earlier
            // Left or Right input keeps it moving.
            if (false == m_playing || true == m_ready || true == m_pause)
            {
                if (null != player)
                {
                    player.OnUserEvent(Type.EUserEvent.Idle);
                }
                return;
            }

            // Counted only past the early return above, so ready and paused time is not included.
            m_play_time += Time.deltaTime;

            if (null != player)
            {
                bool fire = false;
                // Fire is sent only on the frame an arrow is first pressed, while Left and Right
                // below follow the held key. Left wins when both arrows are held.
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow)) fire = true;

                if (true == fire)
                {
                    player.OnUserEvent(Type.EUserEvent.Fire, true);
                }

                if (Input.GetKey(KeyCode.LeftArrow))
                {
                    player.OnUserEvent(Type.EUserEvent.Left);
                }
                else if (Input.GetKey(KeyCode.RightArrow))
                {
                    player.OnUserEvent(Type.EUserEvent.Right);
                }
                else
                {
                    player.OnUserEvent(Type.EUserEvent.Idle);
                }

                // Number keys 1 to 5 map to five jump events. Only the lowest key pressed down
                // this frame is sent.
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    player.OnUserEvent(Type.EUserEvent.Jump_1);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    player.OnUserEvent(Type.EUserEvent.Jump_2);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    player.OnUserEvent(Type.EUserEvent.Jump_3);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha4))
                {
                    player.OnUserEvent(Type.EUserEvent.Jump_4);
                }
                else if (Input.GetKeyDown(KeyCode.Alpha5))
                {
                    player.OnUserEvent(Type.EUserEvent.Jump_5);
                }
            }
        }

        /// <summary>
        /// While playing, not ready and not paused, each active block under a cell gets
        /// OnFixedUpdate with the fixed step. Inactive blocks, such as collected stars or spawn
        /// markers hidden by Play, are skipped.
        /// </summary>
        void FixedUpdate()
        {
            if (false == m_playing || true == m_ready || true == m_pause)
            {
                return;
            }

            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                // Passing true also finds blocks whose object is inactive; the activeSelf check
                // then filters them out.
                Block block = m_grids[i].GetComponentInChildren<Block>(true);
                if (null != block && block.gameObject.activeSelf)
                {
                    block.OnFixedUpdate(Time.fixedDeltaTime);
                }
            }
        }

        /// <summary>
        /// Turns the edited grid into a running stage. It first hides every spawn block and picks
        /// one spawn position at random. Unless already playing, it then copies each cell's record
        /// into its block, links trigger blocks to their targets and decides which blocks start at
        /// once. Finally it places and activates the player. Stop reverses the per-block links.
        /// </summary>
        public void Play()
        {
            Vector3 spawn_pos = Vector3.zero;
            List<Vector3> spawn_pos_list = new List<Vector3>();
            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                if (Type.EBlock.Block_Spawn == m_grid_editors[i].m_block_type)
                {
                    spawn_pos_list.Add(m_grids[i].transform.position);

                    // The spawn marker block is hidden for play, and Stop shows it again by
                    // toggling each block's object. This runs before the m_playing check below, so
                    // a repeat call while playing still hides the markers.
                    m_grids[i].GetComponentInChildren<Block>(true).gameObject.SetActive(false);
                }
            }
            // With no spawn cell nothing else changes, and m_playing stays false.
            if (0 == spawn_pos_list.Count)
            {
                return;
            }

            // The int overload of Random.Range excludes its upper bound, so with two spawn cells
            // it returns 0 or 1.
            spawn_pos = spawn_pos_list[Random.Range(0, spawn_pos_list.Count)];

            // A second Play while playing returns here, so trigger targets are never added twice.
            if (true == m_playing)
            {
                return;
            }

            m_playing = true;
            // m_ready starts true, so the player stays frozen until the next Return press in
            // Update.
            m_ready = true;
            m_pause = false;
            m_play_time = 0.0f;
            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                GridEditor grid_editor = m_grid_editors[i];

                // Passing true finds the block even when its object is inactive, which matters for
                // the spawn blocks hidden just above.
                Block block = m_grids[i].GetComponentInChildren<Block>(true);
                if (null == block)
                {
                    continue;
                }
                block.SetOpacity(1.0f);
                block.RootTransform.gameObject.SetActive(true);
                
                // The ghost sprite starts hidden and is turned on below only for a Blink or Switch
                // behaviour.
                block.GhostSprite.enabled = false;
                block.Refresh(grid_editor.m_material_id, grid_editor.m_back_prop);

                if(null != block.DestroyTrigger)
                {
                    block.DestroyTrigger.m_wait_time = grid_editor.m_destory_wait_time;
                }

                if (null != block.FireTrigger)
                {
                    // The record's fire speed is cast to int and used as an index into
                    // Setting.m_block_fire_speeds. Edit-mode placement sets the block's speed to 0
                    // instead.
                    block.FireTrigger.m_fire_speed = Setting.m_block_fire_speeds[(int)grid_editor.m_fire_speed];
                }

                if(null != block.SwingTrigger)
                {
                    block.SwingTrigger.Ready(grid_editor.m_swing_start, grid_editor.m_swing_speed, grid_editor.m_swing_wait_time);
                }

                if(null != block.ZiplineTrigger)
                {
                    // A zipline link is usable only when it points to another cell inside the
                    // grid. Otherwise the error is logged with the cell index, and the zipline
                    // gets a zero offset.
                    if (grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                    {
                        Debug.LogError("StageEditor.Play ( grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= ( m_row_cnt * m_column_cnt ) : " + i.ToString());
                        block.ZiplineTrigger.Ready(Vector3.zero);
                    }
                    else
                    {
                        // The zipline top is passed as an offset from this block in cells times
                        // m_grid_size. It uses the linked cell's column (index / m_row_cnt) for y
                        // and its row (index % m_row_cnt) for z. With 15 rows, link 40 is column
                        // 2, row 10. For a block at column 5, row 3, that gives y = -3 cells and z
                        // = +7 cells.
                        Vector3 top = Vector3.zero;
                        top.y = Setting.m_grid_size * ((grid_editor.m_link_zipline_id / m_row_cnt) - block.m_column_index);
                        top.z = Setting.m_grid_size * ((grid_editor.m_link_zipline_id % m_row_cnt) - block.m_row_index);
                        block.ZiplineTrigger.Ready(top);
                    }
                }

                if (null != block.PortalTrigger)
                {
                    // Cleared first so no target from an earlier play survives. A link is set only
                    // when the target cell holds a Portal block.
                    block.PortalTrigger.m_portal = null;

                    // A negative id means no outgoing portal. Any other value is used directly as
                    // a cell index.
                    if (0 <= grid_editor.m_out_portal_id)
                    {
                        Block block_portal = m_grids[grid_editor.m_out_portal_id].GetComponentInChildren<Block>(true);
                        if (null == block_portal || (block_portal.m_block_type != Type.EBlock.Block_Portal))
                        {
                            Debug.LogError("StageEditor.Play ( null == block_portal || block_portal.m_block_type != Type.EBlock.Block_Portal ) : " + i.ToString());
                        }
                        else
                        {
                            block.PortalTrigger.m_portal = block_portal;
                        }
                    }
                }

                // Remembers a Trigger_1 source for the Switch colour below. If both trigger slots
                // point at Trigger_1 blocks, the second slot wins.
                Block trigger_block = null;
                // Each block starts on its own unless a trigger link or a Switch behaviour below
                // turns this off.
                block.m_auto_start = true;

                // A negative trigger id means no link. The source cell must hold one of the
                // Trigger_1 to Trigger_5 types and have a BehaviourTrigger; otherwise the link is
                // logged and skipped.
                if (0 <= grid_editor.m_trigger_id)
                {
                    Block block_trigger = m_grids[grid_editor.m_trigger_id].GetComponentInChildren<Block>(true);
                    if (null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5)
                    {
                        Debug.LogError("StageEditor.Play ( null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5 ) : " + i.ToString());
                    }
                    else if (null == block_trigger.BehaviourTrigger)
                    {
                        Debug.LogError("StageEditor.Play ( null == block_trigger.BehaviourTrigger ) : " + i.ToString());
                    }
                    else
                    {
                        // A link disables auto start unless the source is Trigger_1 with an even
                        // MaterialID. A Trigger_1 with material 0 or 2 leaves the block running;
                        // material 1 or 3, or any Trigger_2 to Trigger_5 source, makes the block
                        // wait.
                        if (block_trigger.m_block_type != Type.EBlock.Block_Trigger_1 || 1 == block_trigger.MaterialID % 2)
                        {
                            block.m_auto_start = false;
                        }

                        if(block_trigger.m_block_type == Type.EBlock.Block_Trigger_1)
                        {
                            trigger_block = block_trigger;
                        }

                        // The trigger keeps this block in its target list. Stop clears that list,
                        // so targets do not pile up across runs.
                        block_trigger.BehaviourTrigger.m_targets.Add(block);
                    }
                }

                // The second trigger slot is handled the same way, and either slot alone can
                // disable auto start.
                if (0 <= grid_editor.m_trigger_id_2)
                {
                    Block block_trigger = m_grids[grid_editor.m_trigger_id_2].GetComponentInChildren<Block>(true);
                    if (null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5)
                    {
                        Debug.LogError("StageEditor.Play ( null == block_trigger || block_trigger.m_block_type < Type.EBlock.Block_Trigger_1 || block_trigger.m_block_type > Type.EBlock.Block_Trigger_5 ) : " + i.ToString());
                    }
                    else if (null == block_trigger.BehaviourTrigger)
                    {
                        Debug.LogError("StageEditor.Play ( null == block_trigger.BehaviourTrigger ) : " + i.ToString());
                    }
                    else
                    {
                        if (block_trigger.m_block_type != Type.EBlock.Block_Trigger_1 || 1 == block_trigger.MaterialID % 2)
                        {
                            block.m_auto_start = false;
                        }

                        if (block_trigger.m_block_type == Type.EBlock.Block_Trigger_1)
                        {
                            trigger_block = block_trigger;
                        }

                        block_trigger.BehaviourTrigger.m_targets.Add(block);
                    }
                }

                // The block's behaviour list is rebuilt from the record on every Play. SetOwner is
                // called on each behaviour with this block, and null slots are skipped.
                block.m_behaviours.Clear();
                for (int j = 0; j < grid_editor.m_behaviours.Length; ++j)
                {
                    if (null == grid_editor.m_behaviours[j])
                    {
                        continue;
                    }

                    block.m_behaviours.Add(grid_editor.m_behaviours[j]);

                    grid_editor.m_behaviours[j].SetOwner(block);

                    if (Type.EBlockBehaviour.Blink == grid_editor.m_behaviours[j].GetBehaviourType() || Type.EBlockBehaviour.Switch == grid_editor.m_behaviours[j].GetBehaviourType())
                    {
                        // Blink and Switch blocks show the ghost sprite. A Switch block takes its
                        // colour from its Trigger_1 source, with MaterialID / 2 selecting from
                        // m_switch_sprite_colors (material 3 gives entry 1). Without such a source
                        // it falls back to the blink colour.
                        block.GhostSprite.enabled = true;

                        if (Type.EBlockBehaviour.Switch == grid_editor.m_behaviours[j].GetBehaviourType())
                        {
                            // A Switch block never starts on its own, whatever its trigger links
                            // say.
                            block.m_auto_start = false;

                            if (null != trigger_block)
                            {
                                block.GhostSprite.color = Block.m_switch_sprite_colors[trigger_block.MaterialID / 2];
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

                // Play passes false here, while every edit-mode path passes true. It runs after
                // all links and behaviours are set, and Play on auto-start blocks comes last.
                block.Ready(false);

                if(true == block.m_auto_start)
                {
                    block.Play();
                }
            }

            // The Player_1 actor is reused: it is unparented, moved, turned to m_spawn_dir and
            // activated, then cast to Player and stored as the current player.
            Actor player = GameSystem.Get().Actor.GetActor(Type.EActor.Player_1);
            // The spawn point is shifted by m_player_depth along x, off the grid plane, and
            // lowered from the spawn cell's centre by half a cell less 0.005. With a grid size of
            // 1, that is 0.495 below the centre.
            spawn_pos.x += Setting.m_player_depth;
            spawn_pos.y -= Setting.m_grid_size * 0.5f - 0.005f;
            player.Transform.SetParent(null);
            player.Transform.position = spawn_pos;
            player.LookAt = m_spawn_dir;
            player.gameObject.SetActive(true);

            GameSystem.Get().Actor.Player = (Player)player;
        }

        /// <summary>
        /// Returns the grid to its edit state after play. Each block is moved back to its recorded
        /// centre and given its record's settings again. The portal and trigger links made by Play
        /// are dropped. Then GameSystem.ReleaseAll runs, and ApplyModifiedProperties resyncs the
        /// blocks in edit mode.
        /// </summary>
        public void Stop()
        {
            // Calling Stop while editing does nothing.
            if (false == m_playing)
            {
                return;
            }

            m_playing = false;
            m_ready = false;
            m_pause = false;
            m_play_time = 0.0f;

            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                GridEditor grid_editor = m_grid_editors[i];

                Block block = m_grids[i].GetComponentInChildren<Block>(true);
                if (null == block)
                {
                    continue;
                }
                // Turning the object off and on brings back blocks hidden during play, such as
                // collected stars and spawn markers.
                block.gameObject.SetActive(false);
                block.gameObject.SetActive(true);

                // m_center is the world position recorded when the block was placed, so blocks
                // that moved during play snap back.
                block.Transform.position = block.m_center;
                block.Transform.rotation = Quaternion.identity;
                if (null != block.SubTransform)
                {
                    block.SubTransform.rotation = Quaternion.identity;
                }
                block.SetOpacity(1.0f);
                block.RootTransform.gameObject.SetActive(true);
                block.SetShow(true);

                if (null != block.DestroyTrigger)
                {
                    block.DestroyTrigger.m_wait_time = grid_editor.m_destory_wait_time;
                }

                if(null != block.FireTrigger)
                {
                    block.FireTrigger.m_fire_speed = Setting.m_block_fire_speeds[(int)grid_editor.m_fire_speed];
                }

                if(null != block.SwingTrigger)
                {
                    block.SwingTrigger.Ready(grid_editor.m_swing_start, grid_editor.m_swing_speed, grid_editor.m_swing_wait_time);
                }

                if(null != block.ZiplineTrigger)
                {
                    if (grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                    {
                        Debug.LogError("StageEditor.Stop ( grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= ( m_row_cnt * m_column_cnt ) : " + i.ToString());
                        block.ZiplineTrigger.Ready(Vector3.zero);
                    }
                    else
                    {
                        Vector3 top = Vector3.zero;
                        top.y = Setting.m_grid_size * ((grid_editor.m_link_zipline_id / m_row_cnt) - block.m_column_index);
                        top.z = Setting.m_grid_size * ((grid_editor.m_link_zipline_id % m_row_cnt) - block.m_row_index);
                        block.ZiplineTrigger.Ready(top);
                    }
                }

                if (null != block.PortalTrigger)
                {
                    // Portal targets are only set by Play; clearing them keeps edit mode free of
                    // links.
                    block.PortalTrigger.m_portal = null;
                }

                // The ghost colour goes back to white, or to the blink colour for a Blink
                // behaviour, so a Switch block loses its trigger colour. Whether the ghost shows
                // is set again by ApplyModifiedProperties at the end.
                block.GhostSprite.color = Color.white;
                for (int j = 0; j < grid_editor.m_behaviours.Length; ++j)
                {
                    if (null == grid_editor.m_behaviours[j])
                    {
                        continue;
                    }

                    if (Type.EBlockBehaviour.Blink == grid_editor.m_behaviours[j].GetBehaviourType())
                    {
                        block.GhostSprite.color = Block.m_blink_sprite_color;
                    }
                }

                if(null != block.BehaviourTrigger)
                {
                    // Play added targets to this list. Clearing it keeps the next Play from adding
                    // each target a second time.
                    block.BehaviourTrigger.m_targets.Clear();
                }

                block.Stop();
            }

            // ApplyModifiedProperties runs with m_playing already false, so it refreshes materials
            // and calls Ready(true) on each block whose type still matches its record.
            GameSystem.Get().ReleaseAll();
            ApplyModifiedProperties();
        }

        /// <summary>
        /// Reapplies each cell's material and back prop whenever the world changes, both in edit
        /// mode and during play.
        /// </summary>
        void OnWorldChanged(Object param)
        {
            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                Block block = m_grids[i].GetComponentInChildren<Block>(true);
                if (null == block)
                {
                    continue;
                }

                block.Refresh(m_grid_editors[i].m_material_id, m_grid_editors[i].m_back_prop);
            }
        }

        /// <summary>
        /// The event parameter must be the star Block. Its object is hidden, an effect plays at its
        /// root, and a sound also plays when Setting.m_use_sfx is on. Stop shows the star again.
        /// </summary>
        void OnTriggerStar(Object param)
        {
            Block block = (Block)param;
            block.gameObject.SetActive(false);
            GameSystem.Get().Effect.Play(Setting.m_base_path_vfx + "get_star", -1, false, block.RootTransform, Vector3.zero);

            if(true == Setting.m_use_sfx)
            {
                GameSystem.Get().Sound.Play(Setting.m_base_path_sfx + "point_get", -1, false, false, block.RootTransform);
            }
        }

        /// <summary>
        /// Pauses play, which stops player input in Update and block ticks in FixedUpdate until
        /// Stop. The player is frozen only while GameProperty does not yet report a goal.
        /// </summary>
        void OnTriggerGoal(Object param)
        {
            Block block = (Block)param;

            Player player = GameSystem.Get().Actor.Player;
            if (null != player)
            {
                if (false == GameProperty.Get().IsGoal)
                {
                    player.OnUserEvent(Type.EUserEvent.Freeze, true);
                }
            }

            m_pause = true;
        }

        /// <summary>
        /// Death pauses the same way. The next Return press still reaches Stop, because m_playing
        /// stays true.
        /// </summary>
        void OnPlayerDeadAnimBegin(Object param)
        {
            m_pause = true;
        }

        void OnIngameSceneLoaded(Object param)
        {
        }

        /// <summary>
        /// Discards the current grid and builds a fresh one of m_row_cnt * m_column_cnt empty
        /// records and cell objects. Existing blocks go back to the object pool, and the cell
        /// objects are destroyed at once. With auto_fill_wall, the outer ring of records is marked
        /// as walls, but no blocks are created here; ApplyModifiedProperties creates them from the
        /// records.
        /// </summary>
        public void Initialize(bool auto_fill_wall = true)
        {
            // Clears the selection so OnGUI highlights no cell of the new grid.
            m_selected_index = -1;

            if (null != m_grid_editors)
            {
                for (int i = 0; i < m_grid_editors.Length; ++i)
                {
                    GridEditor grid_editor = m_grid_editors[i];

                    GameObject go = m_grids[i];
                    Block block = go.GetComponentInChildren<Block>(true);
                    if (null != block)
                    {
                        // The block is handed back to the pool before DestroyImmediate removes its
                        // parent cell object.
                        GameSystem.Get().ObjectPool.ReleaseGameobject(block.gameObject);
                    }
                    // DestroyImmediate removes the old cells right away, before the new ones with
                    // the same names are created, and it also works outside play mode.
                    DestroyImmediate(go);
                }
            }

            // Half extents of the grid, centred on the editor's origin: rows span z and columns
            // span y.
            float row_size = Setting.m_grid_size * m_row_cnt * 0.5f;
            float column_size = Setting.m_grid_size * m_column_cnt * 0.5f;

            m_grid_editors = new GridEditor[m_row_cnt * m_column_cnt];
            m_grids = new GameObject[m_row_cnt * m_column_cnt];
            for (int index = 0; index < m_grids.Length; ++index)
            {
                Vector3 pos = Vector3.zero;
                pos.x = 0.0f;
                // Cell centres: with a grid size of 1 and 15 rows, row_size is 7.5. So index 0
                // gets z = -7.5 + 0 + 0.5 = -7.0 and index 14 gets z = 7.0. Index 15 starts the
                // next column, one unit higher in y.
                pos.y = (-column_size) + Setting.m_grid_size * (index / m_row_cnt) + Setting.m_grid_size * 0.5f;
                pos.z = (-row_size) + Setting.m_grid_size * (index % m_row_cnt) + Setting.m_grid_size * 0.5f;

                GridEditor grid_editor = new GridEditor();
                grid_editor.m_index = index;
                grid_editor.m_block_type = Type.EBlock.Block_Empty;
                grid_editor.m_center = pos;
                if (true == auto_fill_wall)
                {
                    // A cell is a wall when it is in the first or last row (index % m_row_cnt is
                    // 0, or index + 1 is a multiple of m_row_cnt) or in the first or last column.
                    // With 15 rows, index 14 is a wall because 15 % 15 is 0.
                    if (0 == (index % m_row_cnt) ||
                        0 == ((index + 1) % m_row_cnt) ||
                        0 == (index / m_row_cnt) ||
                        (m_column_cnt - 1) == (index / m_row_cnt))
                    {
                        grid_editor.m_block_type = Type.EBlock.Block_Wall;
                    }
                }

                m_grid_editors[index] = grid_editor;

                // Cell objects are named by their index and placed in the editor's local space.
                GameObject go = new GameObject(index.ToString());
                go.transform.SetParent(transform);
                go.transform.localPosition = pos;
                m_grids[index] = go;
            }
        }

        /// <summary>
        /// Converts a position on the grid plane to row (from z) and column (from y), returning
        /// false outside the grid. The position is compared with the centred extents as given, with
        /// no transform applied.
        /// </summary>
        public bool GetBlockCoord(Vector3 pos, out int row, out int column)
        {
            float row_size = Setting.m_grid_size * m_row_cnt * 0.5f;
            float column_size = Setting.m_grid_size * m_column_cnt * 0.5f;

            // The 0.1 margin shrinks the accepted area on every side, so a point within 0.1 of an
            // edge is rejected. It also keeps row below m_row_cnt and column below m_column_cnt
            // after the division.
            if (-row_size > (pos.z - 0.1f) || (pos.z + 0.1f) > row_size ||
                -column_size > (pos.y - 0.1f) || (pos.y + 0.1f) > column_size)
            {
                row = 0;
                column = 0;
                return false;
            }

            // Inside the margin both sums are positive, so the int cast acts as a floor. With a
            // grid size of 1 and 15 rows, z = 0.2 gives (0.2 + 7.5) / 1 = 7.7, which is row 7.
            row = (int)((pos.z + row_size) / Setting.m_grid_size);
            column = (int)((pos.y + column_size) / Setting.m_grid_size);

            return true;
        }

        public void OnMouseRelease()
        {
            
        }

        /// <summary>
        /// Selects the pressed cell. While Space is held it paints m_selected_block there; while C
        /// is held it clears the cell to Empty; with neither key held only the selection moves.
        /// Painting the same type again keeps the block and only changes its material by the held
        /// number key. A different type returns the old block to the pool, resets the record and
        /// takes a new block from the pool.
        /// </summary>
        public void OnMousePressing(int row, int column)
        {
            // Row and column are used as given, normally as produced by GetBlockCoord.
            m_selected_index = row + (column * m_row_cnt);

            Type.EBlock selected_block = Type.EBlock.Block_Empty;

            if (true == Input.GetKey(KeyCode.Space))
            {
                selected_block = m_selected_block;
            }
            else if (true == Input.GetKey(KeyCode.C))
            {
                selected_block = Type.EBlock.Block_Empty;
            }
            else
            {
                return;
            }

            // 이전 그리드
            GameObject index_go = m_grids[m_selected_index];
            Block old_block = index_go.GetComponentInChildren<Block>(true);
            if (null != old_block)
            {
                // Same type again: when the block has more than one material, the held digit picks
                // one; otherwise nothing changes.
                if (old_block.m_block_type == selected_block)
                {
                    int mat_num = old_block.NumOfMaterial();
                    if (1 < mat_num)
                    {
                        // Holding digit k selects material k when k is below the material count.
                        // No digit, or a digit that is too high, selects material 0. With three
                        // materials, key 2 gives material 2 and key 3 gives 0; the lowest held
                        // digit wins.
                        int mat_id = 0;
                        for (int i = 0; i < 9; ++i)
                        {
                            if (true == Input.GetKey((KeyCode.Alpha1 + i)))
                            {
                                if (i + 1 >= mat_num)
                                {
                                    break;
                                }

                                mat_id = i + 1;
                                break;
                            }
                        }

                        m_grid_editors[m_selected_index].m_material_id = mat_id;
                        old_block.Refresh(m_grid_editors[m_selected_index].m_material_id, m_grid_editors[m_selected_index].m_back_prop);

                        // Ghost visibility is worked out again: it shows only for a Blink or
                        // Switch behaviour.
                        old_block.GhostSprite.enabled = false;
                        for (int j = 0; j < m_grid_editors[m_selected_index].m_behaviours.Length; ++j)
                        {
                            if (null == m_grid_editors[m_selected_index].m_behaviours[j])
                            {
                                continue;
                            }

                            if (Type.EBlockBehaviour.Blink == m_grid_editors[m_selected_index].m_behaviours[j].GetBehaviourType() || Type.EBlockBehaviour.Switch == m_grid_editors[m_selected_index].m_behaviours[j].GetBehaviourType())
                            {
                                old_block.GhostSprite.enabled = true;
                            }
                        }
                    }

                    // Returns without touching the record's type or calling Clear, so the cell's
                    // other settings are kept.
                    return;
                }

                // For a different type, including Empty when erasing, the old block goes back to
                // the pool.
                GameSystem.Get().ObjectPool.ReleaseGameobject(old_block.gameObject);
            }

            m_grid_editors[m_selected_index].m_block_type = selected_block;
            // Clear is called on the record after its new type is written.
            m_grid_editors[m_selected_index].Clear();

            if (Type.EBlock.Block_Empty != selected_block)
            {
                // The pool key is the string hash of the lower-cased path block/<type name>, built
                // the same way as in ApplyModifiedProperties.
                GameObject go = GameSystem.Get().ObjectPool.GetGameObject((("block/" + selected_block).ToString().ToLower()).GetHashCode());
                go.SetActive(true);
                go.transform.SetParent(index_go.transform);
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;

                Block block = go.GetComponent<Block>();
                block.m_row_index = row;
                block.m_column_index = column;
                // The centre is taken after parenting, in world space; Stop moves the block back
                // to it.
                block.m_center = go.transform.position;

                int mat_num = block.NumOfMaterial();
                if (1 < mat_num)
                {
                    // Same digit rule as above, except that with no usable digit the material id
                    // keeps whatever value the record holds after Clear.
                    for (int i = 0; i < 9; ++i)
                    {
                        if (true == Input.GetKey((KeyCode.Alpha1 + i)))
                        {
                            if (i + 1 >= mat_num)
                            {
                                break;
                            }

                            m_grid_editors[m_selected_index].m_material_id = i + 1;
                            break;
                        }
                    }
                }
                
                block.Refresh(m_grid_editors[m_selected_index].m_material_id, m_grid_editors[m_selected_index].m_back_prop);

                if(null != block.DestroyTrigger)
                {
                    // In edit mode, destroy wait and fire speed are zeroed on the block; Play
                    // copies the record's values back in.
                    block.DestroyTrigger.m_wait_time = 0.0f;
                }

                if(null != block.FireTrigger)
                {
                    block.FireTrigger.m_fire_speed = 0.0f;
                }

                if(null != block.SwingTrigger)
                {
                    block.SwingTrigger.Ready(m_grid_editors[m_selected_index].m_swing_start, m_grid_editors[m_selected_index].m_swing_speed, m_grid_editors[m_selected_index].m_swing_wait_time);
                }

                if(null != block.ZiplineTrigger)
                {
                    // Same validity rule and offset as in Play, but an invalid link is not logged
                    // here.
                    if (m_grid_editors[m_selected_index].m_index == m_grid_editors[m_selected_index].m_link_zipline_id 
                    || 0 > m_grid_editors[m_selected_index].m_link_zipline_id || m_grid_editors[m_selected_index].m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                    {
                        block.ZiplineTrigger.Ready(Vector3.zero);
                    }
                    else
                    {
                        Vector3 top = Vector3.zero;
                        top.y = Setting.m_grid_size * ((m_grid_editors[m_selected_index].m_link_zipline_id / m_row_cnt) - block.m_column_index);
                        top.z = Setting.m_grid_size * ((m_grid_editors[m_selected_index].m_link_zipline_id % m_row_cnt) - block.m_row_index);
                        block.ZiplineTrigger.Ready(top);
                    }
                }

                if(null != block.PortalTrigger)
                {
                    block.PortalTrigger.m_portal = null;
                }

                block.GhostSprite.enabled = false;
                block.GhostSprite.color = Color.white;

                block.m_behaviours.Clear();
                for (int j = 0; j < m_grid_editors[m_selected_index].m_behaviours.Length; ++j)
                {
                    if (null == m_grid_editors[m_selected_index].m_behaviours[j])
                    {
                        continue;
                    }

                    block.m_behaviours.Add(m_grid_editors[m_selected_index].m_behaviours[j]);

                    m_grid_editors[m_selected_index].m_behaviours[j].SetOwner(block);

                    if (Type.EBlockBehaviour.Blink == m_grid_editors[m_selected_index].m_behaviours[j].GetBehaviourType() || Type.EBlockBehaviour.Switch == m_grid_editors[m_selected_index].m_behaviours[j].GetBehaviourType())
                    {
                        block.GhostSprite.enabled = true;
                    }
                }

                // Ready(true) is called only when not playing; a block painted during play is left
                // without it.
                if (false == m_playing)
                {
                    block.Ready(true);
                }
            }
        }

        /// <summary>
        /// Brings each cell's block in line with its record, for example after the records are
        /// edited or after Stop. A block of the right type is updated in place. A block of the
        /// wrong type goes back to the pool, and a missing block for a non-empty record is taken
        /// from the pool and set up much as in OnMousePressing.
        /// </summary>
        public void ApplyModifiedProperties()
        {
            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                GridEditor grid_editor = m_grid_editors[i];

                GameObject index_go = m_grids[i];
                Block block = index_go.GetComponentInChildren<Block>(true);

                // Cells with no block and an Empty record are skipped.
                if (null != block || grid_editor.m_block_type != Type.EBlock.Block_Empty)
                {
                    if (null != block && block.m_block_type == grid_editor.m_block_type)
                    {
                        // While playing, the material refresh, Ready(true) and the swing and
                        // zipline setup are skipped; only the behaviour list and ghost visibility
                        // are updated.
                        if (false == m_playing)
                        {
                            block.Refresh(grid_editor.m_material_id, grid_editor.m_back_prop);
                        }

                        block.GhostSprite.enabled = false;

                        block.m_behaviours.Clear();
                        for (int j = 0; j < grid_editor.m_behaviours.Length; ++j)
                        {
                            if (null == grid_editor.m_behaviours[j])
                            {
                                continue;
                            }

                            block.m_behaviours.Add(grid_editor.m_behaviours[j]);

                            grid_editor.m_behaviours[j].SetOwner(block);

                            if (Type.EBlockBehaviour.Blink == grid_editor.m_behaviours[j].GetBehaviourType() || Type.EBlockBehaviour.Switch == grid_editor.m_behaviours[j].GetBehaviourType())
                            {
                                block.GhostSprite.enabled = true;
                            }
                        }

                        if(false == m_playing)
                        {
                            block.Ready(true);

                            if(null != block.SwingTrigger)
                            {
                                block.SwingTrigger.Ready(grid_editor.m_swing_start, grid_editor.m_swing_speed, grid_editor.m_swing_wait_time);
                            }

                            if(null != block.ZiplineTrigger)
                            {
                                if (grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                                {
                                    block.ZiplineTrigger.Ready(Vector3.zero);
                                }
                                else
                                {
                                    Vector3 top = Vector3.zero;
                                    top.y = Setting.m_grid_size * ((grid_editor.m_link_zipline_id / m_row_cnt) - block.m_column_index);
                                    top.z = Setting.m_grid_size * ((grid_editor.m_link_zipline_id % m_row_cnt) - block.m_row_index);
                                    block.ZiplineTrigger.Ready(top);
                                }
                            }
                        }
                    }
                    else
                    {
                        // For a wrong type, or a record changed to Empty, the old block leaves
                        // first.
                        if (null != block)
                        {
                            GameSystem.Get().ObjectPool.ReleaseGameobject(block.gameObject);
                        }

                        if(Type.EBlock.Block_Empty != grid_editor.m_block_type)
                        {
                            GameObject go = GameSystem.Get().ObjectPool.GetGameObject((("block/" + grid_editor.m_block_type).ToString().ToLower()).GetHashCode());
                            go.SetActive(true);
                            go.transform.SetParent(index_go.transform);
                            go.transform.localPosition = Vector3.zero;
                            go.transform.localRotation = Quaternion.identity;

                            block = go.GetComponent<Block>();
                            // Row and column are rebuilt from the index: with 15 rows, index 40 is
                            // row 10, column 2.
                            block.m_row_index = grid_editor.m_index % m_row_cnt;
                            block.m_column_index = grid_editor.m_index / m_row_cnt;
                            block.m_center = go.transform.position;

                            block.Refresh(grid_editor.m_material_id, grid_editor.m_back_prop);
                            
                            if(null != block.DestroyTrigger)
                            {
                                block.DestroyTrigger.m_wait_time = 0.0f;
                            }

                            if(null != block.FireTrigger)
                            {
                                block.FireTrigger.m_fire_speed = 0.0f;
                            }

                            if(null != block.SwingTrigger)
                            {
                                block.SwingTrigger.Ready(grid_editor.m_swing_start, grid_editor.m_swing_speed, grid_editor.m_swing_wait_time);
                            }

                            if(null != block.ZiplineTrigger)
                            {
                                if (grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                                {
                                    block.ZiplineTrigger.Ready(Vector3.zero);
                                }
                                else
                                {
                                    Vector3 top = Vector3.zero;
                                    top.y = Setting.m_grid_size * ((grid_editor.m_link_zipline_id / m_row_cnt) - block.m_column_index);
                                    top.z = Setting.m_grid_size * ((grid_editor.m_link_zipline_id % m_row_cnt) - block.m_row_index);
                                    block.ZiplineTrigger.Ready(top);
                                }
                            }

                            if(null != block.PortalTrigger)
                            {
                                block.PortalTrigger.m_portal = null;
                            }

                            block.GhostSprite.enabled = false;
                            block.GhostSprite.color = Color.white;

                            block.m_behaviours.Clear();
                            for (int j = 0; j < grid_editor.m_behaviours.Length; ++j)
                            {
                                if (null == grid_editor.m_behaviours[j])
                                {
                                    continue;
                                }

                                block.m_behaviours.Add(grid_editor.m_behaviours[j]);

                                grid_editor.m_behaviours[j].SetOwner(block);
                            }

                            // This branch calls Ready(true) whether or not play is running.
                            block.Ready(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws editor guides. Yellow lines run from each cell to its outgoing portal cell, and
        /// magenta lines to each trigger cell. A white line runs from a Revolution cell to where
        /// its block is now, and cyan steps follow a Waypoint path. Red grid lines are added when
        /// m_draw_grid is set.
        /// </summary>
        void OnDrawGizmos()
        {
            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                GridEditor grid_editor = m_grid_editors[i];

                GameObject go = m_grids[i];

                if (0 <= grid_editor.m_out_portal_id)
                {
                    // Lines end at the linked block's transform when the cell has one, otherwise
                    // at the empty cell object.
                    GameObject go_portal = m_grids[grid_editor.m_out_portal_id];
                    Block block_portal = go_portal.GetComponentInChildren<Block>(true);
                    if (null != block_portal)
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawLine(go.transform.position, block_portal.Transform.position);
                    }
                    else
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawLine(go.transform.position, go_portal.transform.position);
                    }
                }

                if (0 <= grid_editor.m_trigger_id)
                {
                    GameObject go_trigger = m_grids[grid_editor.m_trigger_id];
                    Block block_trigger = go_trigger.GetComponentInChildren<Block>(true);
                    if (null != block_trigger)
                    {
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(go.transform.position, block_trigger.Transform.position);
                    }
                    else
                    {
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(go.transform.position, go_trigger.transform.position);
                    }
                }

                if (0 <= grid_editor.m_trigger_id_2)
                {
                    GameObject go_trigger = m_grids[grid_editor.m_trigger_id_2];
                    Block block_trigger = go_trigger.GetComponentInChildren<Block>(true);
                    if (null != block_trigger)
                    {
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(go.transform.position, block_trigger.Transform.position);
                    }
                    else
                    {
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(go.transform.position, go_trigger.transform.position);
                    }
                }

                for(int j = 0; j < grid_editor.m_behaviours.Length; ++j)
                {
                    if(null == grid_editor.m_behaviours[j])
                    {
                        continue;
                    }

                    if (Type.EBlockBehaviour.Revolution == grid_editor.m_behaviours[j].GetBehaviourType() ||
                        Type.EBlockBehaviour.Waypoint == grid_editor.m_behaviours[j].GetBehaviourType())
                    {
                        Block block = go.GetComponentInChildren<Block>(true);
                        if (null != block)
                        {
                            if (Type.EBlockBehaviour.Revolution == grid_editor.m_behaviours[j].GetBehaviourType())
                            {
                                Gizmos.color = Color.white;
                                Gizmos.DrawLine(go.transform.position, block.Transform.position);
                            }
                            else if (Type.EBlockBehaviour.Waypoint == grid_editor.m_behaviours[j].GetBehaviourType())
                            {
                                // Each waypoint moves one cell from the previous point: Left and
                                // Right along z, Up and Down along y. Any other direction leaves a
                                // zero-length segment. The path starts at the cell object, not at
                                // the block's current position.
                                BlockBehaviourWaypoint behaviour = (BlockBehaviourWaypoint)grid_editor.m_behaviours[j];

                                Vector3 prev_point = go.transform.position;
                                for(int waypoint_index = 0; waypoint_index < behaviour.m_waypoint_num; ++waypoint_index)
                                {
                                    Vector3 pos = prev_point;
                                    switch(behaviour.m_waypoints[waypoint_index])
                                    {
                                        case Type.EDirection.Left:  pos.z -= Setting.m_grid_size;   break;
                                        case Type.EDirection.Right: pos.z += Setting.m_grid_size;   break;
                                        case Type.EDirection.Up:    pos.y += Setting.m_grid_size;   break;
                                        case Type.EDirection.Down:  pos.y -= Setting.m_grid_size;   break;
                                    }

                                    Gizmos.color = Color.cyan;
                                    Gizmos.DrawLine(prev_point, pos);

                                    prev_point = pos;
                                }
                            }
                        }
                    }
                }
            }

            if (false == m_draw_grid)
            {
                return;
            }

            Gizmos.color = Color.red;

            float row_size = Setting.m_grid_size * m_row_cnt * 0.5f;
            float column_size = Setting.m_grid_size * m_column_cnt * 0.5f;

            // m_row_cnt + 1 lines at constant z close both ends of the row span, each running the
            // full column height along y; the loop below does the same for columns. Points are in
            // local space and go through TransformPoint, so the grid follows the editor's
            // transform.
            for (int i = 0; i <= m_row_cnt; ++i)
            {
                Vector3 point_1 = Vector3.zero;
                point_1.y = -column_size;

                Vector3 point_2 = Vector3.zero;
                point_2.y = column_size;

                point_1.z = point_2.z = (-row_size) + Setting.m_grid_size * i;

                point_1 = transform.TransformPoint(point_1);
                point_2 = transform.TransformPoint(point_2);

                Gizmos.DrawLine(point_1, point_2);
            }

            for (int i = 0; i <= m_column_cnt; ++i)
            {
                Vector3 point_1 = Vector3.zero;
                point_1.z = -row_size;

                Vector3 point_2 = Vector3.zero;
                point_2.z = row_size;

                point_1.y = point_2.y = (-column_size) + Setting.m_grid_size * i;
                
                point_1 = transform.TransformPoint(point_1);
                point_2 = transform.TransformPoint(point_2);

                Gizmos.DrawLine(point_1, point_2);
            }
        }

        /// <summary>
        /// Shows whole seconds of play at the top centre. Then, when m_draw_index is set, it draws
        /// each cell's index at the cell's projected centre.
        /// </summary>
        void OnGUI()
        {
            // A new style is made on each call; its text colour and font are changed per cell
            // below.
            GUIStyle gui_style = new GUIStyle();
            gui_style.normal.textColor = Color.black;
            gui_style.fontStyle = FontStyle.Bold;
            gui_style.alignment = TextAnchor.MiddleCenter;
            gui_style.fontSize = 20;
            gui_style.normal.textColor = Color.white;

            GUI.Label(new Rect(Screen.width / 2, 20.0f, 0.0f, 0.0f), ((int)(m_play_time)).ToString(), gui_style);

            if (false == m_draw_index)
            {
                return;
            }

            gui_style.normal.textColor = Color.black;

            Camera editor_camera = m_camera.GetComponent<Camera>();

            float row_size = Setting.m_grid_size * m_row_cnt * 0.5f;
            float column_size = Setting.m_grid_size * m_column_cnt * 0.5f;

            for (int i = 0; i < m_grid_editors.Length; ++i)
            {
                gui_style.normal.textColor = Color.black;

                GridEditor grid_editor = m_grid_editors[i];
                // Cells linked to a trigger or portal are labelled only when (renderedFrameCount /
                // 10) % 2 is not 1, so their labels blink: shown for 10 frames, hidden for 10.
                // Unlinked cells always show.
                if ((0 > grid_editor.m_trigger_id && 0 > grid_editor.m_trigger_id_2 && 0 > grid_editor.m_out_portal_id) || 1 != ((Time.renderedFrameCount / 10) % 2))
                {
                    // Red marks a trigger link whose source record is not a Trigger_1 to Trigger_5
                    // type, checked from the records rather than the blocks. It also marks a
                    // zipline cell whose link fails the same rule Play uses.
                    if (0 <= grid_editor.m_trigger_id)
                    {
                        if (m_grid_editors[grid_editor.m_trigger_id].m_block_type < Type.EBlock.Block_Trigger_1 || m_grid_editors[grid_editor.m_trigger_id].m_block_type > Type.EBlock.Block_Trigger_5)
                        {
                            gui_style.normal.textColor = Color.red;
                        }
                    }

                    if (0 <= grid_editor.m_trigger_id_2)
                    {
                        if (m_grid_editors[grid_editor.m_trigger_id_2].m_block_type < Type.EBlock.Block_Trigger_1 || m_grid_editors[grid_editor.m_trigger_id_2].m_block_type > Type.EBlock.Block_Trigger_5)
                        {
                            gui_style.normal.textColor = Color.red;
                        }
                    }

                    if(grid_editor.m_block_type == Type.EBlock.Block_Zipline)
                    {
                        if (grid_editor.m_index == grid_editor.m_link_zipline_id || 0 > grid_editor.m_link_zipline_id || grid_editor.m_link_zipline_id >= (m_row_cnt * m_column_cnt))
                        {
                            gui_style.normal.textColor = Color.red;
                        }
                    }

                    // The cell centre uses Initialize's formula with this object's world x.
                    // WorldToScreenPoint measures y from the bottom of the screen, so the label
                    // flips it for GUI coordinates, which start at the top.
                    Vector3 pos = Vector3.zero;
                    pos.x = gameObject.transform.position.x;
                    pos.y = (-column_size) + Setting.m_grid_size * (i / m_row_cnt) + Setting.m_grid_size * 0.5f;
                    pos.z = (-row_size) + Setting.m_grid_size * (i % m_row_cnt) + Setting.m_grid_size * 0.5f;
                    pos = editor_camera.WorldToScreenPoint(pos);

                    // The selected cell gets a larger bold label, and trigger-linked cells are
                    // drawn in italic.
                    if (i == m_selected_index)
                    {
                        gui_style.fontStyle = (0 <= grid_editor.m_trigger_id || 0 <= grid_editor.m_trigger_id_2) ? FontStyle.BoldAndItalic : FontStyle.Bold;
                        gui_style.fontSize = 18;
                    }
                    else
                    {
                        gui_style.fontStyle = (0 <= grid_editor.m_trigger_id || 0 <= grid_editor.m_trigger_id_2) ? FontStyle.Italic : FontStyle.Normal;
                        gui_style.fontSize = 10;
                    }
                    GUI.Label(new Rect(pos.x, Screen.height - pos.y, 0.0f, 0.0f), i.ToString(), gui_style);
                }
            }
        }
    }
}
