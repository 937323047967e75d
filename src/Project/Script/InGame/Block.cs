/*
 * Drives one stage block and the trigger components under it. Awake caches the colliders, the
 * renderers under m_root_tm, the first Animation and every TriggerBlock child, and points each
 * trigger's m_block back to this block. Awake must therefore run before any other call. Ready
 * restores the shown state and calls each behaviour's Ready and each trigger's OnReady. Play
 * starts the behaviours, and OnFixedUpdate ticks the behaviours only while playing but ticks the
 * triggers on every call. Stop resets only the triggers, and the m_behaviours list is filled from
 * outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CylaNo;

namespace CylaNo
{
    // 스테이지의 블럭 하나. ( Block/블럭이름 프리팹의 루트 )
    // 루트 : Block, 충돌체, 블럭 트리거 / Root : 보이는 모델 ( BlockPrefab ), Sub : 도는 부분 / Ghost : 깜빡임, 스위치 블럭이 나타날 자리
    public class Block : MonoBehaviour
    {
        // 깜빡임 블럭의 고스트 색.
        public static Color m_blink_sprite_color = new Color( 1.0f, 1.0f, 1.0f, 0.5f );
        // 스위치 블럭의 고스트 색. ( Block_Trigger_1 의 재질 / 2 )
        public static Color[] m_switch_sprite_colors = new Color[]
        {
            new Color( 1.0f, 0.3f, 0.3f, 0.5f ),
            new Color( 0.3f, 0.5f, 1.0f, 0.5f ),
            new Color( 0.3f, 1.0f, 0.3f, 0.5f ),
            new Color( 1.0f, 1.0f, 0.3f, 0.5f ),
        };
        // 골 블럭 이펙트. ( EffectSystem.RemoveUniqueEffect )
        public static int m_goal_vfx_unique_id = -1;

        public Type.EBlock m_block_type = Type.EBlock.Block_Empty;
        /// <summary>
        /// Renderers are searched only under this transform; with it null, SetShow and SetOpacity
        /// touch no renderers.
        /// </summary>
        public Transform m_root_tm = null;
        /// <summary>
        /// Optional; GetRotateTransform and the swing trigger fall back to the block's own
        /// transform when it is null.
        /// </summary>
        public Transform m_sub_tm = null;
        public SpriteRenderer m_ghost_sprite = null;
        public BlockPrefab m_prefab = null;

        [NonSerialized] public int m_row_index = 0;
        [NonSerialized] public int m_column_index = 0;
        /// <summary>
        /// Grid centre that Revolution and Waypoint behaviours offset from in world space; it must
        /// be set before their Ready runs.
        /// </summary>
        [NonSerialized] public Vector3 m_center = Vector3.zero;
        [NonSerialized] public bool m_auto_start = true;
        /// <summary>
        /// Each behaviour needs SetOwner(this) before Ready, Play or OnFixedUpdate, since they all
        /// dereference the owner.
        /// </summary>
        [NonSerialized] public List<BlockBehaviour> m_behaviours = new List<BlockBehaviour>();

        // properties
        public Transform Transform { get { return m_transform; } }
        public Transform RootTransform { get { return m_root_tm; } }
        public Transform SubTransform { get { return m_sub_tm; } }
        public SpriteRenderer GhostSprite { get { return m_ghost_sprite; } }
        public BlockPrefab Prefab { get { return m_prefab; } }
        /// <summary>
        /// Returns the last value passed to Refresh, whether or not a prefab applied it.
        /// </summary>
        public int MaterialID { get { return m_material_id; } }
        public Type.EProp PropType { get { return m_prop_type; } }
        /// <summary>
        /// Each trigger property is null when no child of that type exists.
        /// </summary>
        public TriggerBlockFire FireTrigger { get { return m_fire_trigger; } }
        public TriggerBlockSwing SwingTrigger { get { return m_swing_trigger; } }
        public TriggerBlockZipline ZiplineTrigger { get { return m_zipline_trigger; } }
        public TriggerBlockPortal PortalTrigger { get { return m_portal_trigger; } }
        public TriggerBlockDestroy DestroyTrigger { get { return m_destroy_trigger; } }
        public TriggerBlockBehaviour BehaviourTrigger { get { return m_behaviour_trigger; } }

        void Awake()
        {
            m_transform = base.transform;
            // Passing true includes inactive children, so SetShow also toggles colliders on
            // disabled objects.
            m_colliders = GetComponentsInChildren<Collider>( true );
            m_renderers = ( null != m_root_tm ) ? m_root_tm.GetComponentsInChildren<Renderer>( true ) : new Renderer[0];
            m_animation = GetComponentInChildren<Animation>( true );
            // Triggers dereference m_block, so this assignment has to happen before any trigger
            // callback.
            m_triggers = GetComponentsInChildren<TriggerBlock>( true );
            for( int i=0;i<m_triggers.Length;i++ )
            {
                m_triggers[i].m_block = this;
            }
            // GetComponentInChildren returns the first match only; a second trigger of the same
            // type is reachable only through m_triggers.
            m_fire_trigger = GetComponentInChildren<TriggerBlockFire>( true );
            m_swing_trigger = GetComponentInChildren<TriggerBlockSwing>( true );
            m_zipline_trigger = GetComponentInChildren<TriggerBlockZipline>( true );
            m_portal_trigger = GetComponentInChildren<TriggerBlockPortal>( true );
            m_destroy_trigger = GetComponentInChildren<TriggerBlockDestroy>( true );
            m_behaviour_trigger = GetComponentInChildren<TriggerBlockBehaviour>( true );
        }
        // 재질, 뒷배경 소품.
        public void Refresh( int material_id, Type.EProp prop )
        {
            m_material_id = material_id;
            m_prop_type = prop;
            if( null != m_prefab )
            {
                m_prefab.Refresh( material_id, prop );
            }
        }
        public int NumOfMaterial()
        {
            // Returns 0 when there is no prefab.
            return ( null != m_prefab ) ? m_prefab.m_materials.Length : 0;
        }
        // 처음 상태. ( editor : 에디터에서 편집 중 )
        public void Ready( bool editor )
        {
            // The block is marked shown before the behaviours' Ready runs, so Blink and Switch can
            // hide it again right after.
            m_playing = false;
            SetShow( true );
            for( int i=0;i<m_behaviours.Count;i++ )
            {
                // Behaviours are readied before the triggers.
                m_behaviours[i].Ready( editor );
            }
            for( int i=0;i<m_triggers.Length;i++ )
            {
                m_triggers[i].OnReady( editor );
            }
        }
        // 행동 시작. ( 트리거가 다시 시작하면 스위치 행동은 보임이 바뀐다 )
        public void Play()
        {
            // There is no guard against repeat calls, so a second Play calls each behaviour's Play
            // again; a Switch then flips its visibility once more.
            m_playing = true;
            for( int i=0;i<m_behaviours.Count;i++ )
            {
                m_behaviours[i].Play();
            }
        }
        public void Stop()
        {
            // Behaviours get no stop call; clearing m_playing alone freezes them, because
            // OnFixedUpdate then skips them.
            m_playing = false;
            for( int i=0;i<m_triggers.Length;i++ )
            {
                m_triggers[i].OnStop();
            }
        }
        // 보임 : 사라진 블럭은 충돌하지 않는다.
        public void SetShow( bool show )
        {
            // Colliders and renderers are switched together, so a hidden block neither draws nor
            // collides.
            m_show = show;
            for( int i=0;i<m_colliders.Length;i++ )
            {
                m_colliders[i].enabled = show;
            }
            for( int i=0;i<m_renderers.Length;i++ )
            {
                m_renderers[i].enabled = show;
            }
        }
        public bool GetShow()
        {
            return m_show;
        }
        public void SetOpacity( float opacity )
        {
            // White with alpha = opacity is written to "_Color". Reading .materials gives
            // per-renderer material instances, so blocks sharing one material are not affected
            // together.
            Color color = Color.white;
            color.a = opacity;
            for( int i=0;i<m_renderers.Length;i++ )
            {
                Material[] materials = m_renderers[i].materials;
                for( int j=0;j<materials.Length;j++ )
                {
                    materials[j].SetColor( "_Color", color );
                }
            }
        }
        // 블럭 이벤트. ( 발사, 함정 등의 "event" 애니메이션 )
        public void OnBlockEvent( bool play )
        {
            if( null == m_animation ) return;
            if( play )
            {
                // Stopping first makes "event" restart from its beginning even if it is already
                // playing.
                m_animation.Stop();
                m_animation.Play( "event" );
            }
            else
            {
                m_animation.Stop();
            }
        }
        public void OnFixedUpdate( float delta_time )
        {
            if( m_playing )
            {
                for( int i=0;i<m_behaviours.Count;i++ )
                {
                    m_behaviours[i].OnFixedUpdate( delta_time );
                }
            }
            // Triggers tick even when not playing, so destroy timers and swings run before Play
            // and after Stop.
            for( int i=0;i<m_triggers.Length;i++ )
            {
                m_triggers[i].OnFixedUpdate( delta_time );
            }
        }
        //! members
        private Transform m_transform;
        private Collider[] m_colliders;
        private Renderer[] m_renderers;
        private Animation m_animation;
        private TriggerBlock[] m_triggers;
        private TriggerBlockFire m_fire_trigger;
        private TriggerBlockSwing m_swing_trigger;
        private TriggerBlockZipline m_zipline_trigger;
        private TriggerBlockPortal m_portal_trigger;
        private TriggerBlockDestroy m_destroy_trigger;
        private TriggerBlockBehaviour m_behaviour_trigger;
        private int m_material_id = 0;
        private Type.EProp m_prop_type = Type.EProp.None;
        /// <summary>
        /// Starts true to match SetShow(true) in Ready.
        /// </summary>
        private bool m_show = true;
        private bool m_playing = false;
    }
}
