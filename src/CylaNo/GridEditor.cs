using UnityEngine;

namespace CylaNo
{
    // 그리드 한 칸의 데이터. ( StageEditor 에서 편집, x2bStage 에 저장 )
    [System.Serializable]
    public class GridEditor
    {
        /// <summary>
        /// Both the block and the background prop are kept in one cell record.
        /// </summary>
        public int m_index;                                                 // 그리드 번호 ( 행 + 열 * 행 개수 )
        public Type.EBlock m_block_type = Type.EBlock.Block_Empty;          // 블럭
        public int m_material_id;                                           // 블럭 재질
        public Type.EProp m_back_prop = Type.EProp.None;                    // 뒷배경 소품
        public Vector3 m_center;                                            // 그리드 중심

        public BlockBehaviour[] m_behaviours = new BlockBehaviour[0];       // 블럭 행동

        public float m_destory_wait_time;                                   // 파괴 블럭 : 밟은 뒤 사라질 때까지
        public Type.ESpeed m_fire_speed = Type.ESpeed.Normal;               // 발사 블럭 : Setting.m_block_fire_speeds
        public float m_swing_start;                                         // 그네 블럭 : 시작 시간
        public float m_swing_speed;                                         // 그네 블럭 : 초당 각도
        public float m_swing_wait_time;                                     // 그네 블럭 : 양 끝에서 멈추는 시간
        /// <summary>
        /// -1 means no linked grid; Clear() puts this and the other grid links below back to -1.
        /// </summary>
        public int m_link_zipline_id = -1;                                  // 집라인 블럭 : 반대편 그리드
        public int m_out_portal_id = -1;                                    // 포탈 블럭 : 나가는 포탈 그리드
        public int m_trigger_id = -1;                                       // 이 블럭을 시작하는 트리거 그리드
        public int m_trigger_id_2 = -1;                                     // 이 블럭을 시작하는 트리거 그리드 2

        // 블럭이 바뀌면 블럭 설정을 지운다.
        public void Clear()
        {
            // Only the per-block settings are reset. m_index, m_block_type and m_center stay, so
            // the cell keeps its position and its new block type.
            m_material_id = 0;
            m_back_prop = Type.EProp.None;
            // A fresh empty array, not null, matching the field initializer.
            m_behaviours = new BlockBehaviour[0];
            m_destory_wait_time = 0.0f;
            m_fire_speed = Type.ESpeed.Normal;
            m_swing_start = 0.0f;
            m_swing_speed = 0.0f;
            m_swing_wait_time = 0.0f;
            m_link_zipline_id = -1;
            m_out_portal_id = -1;
            m_trigger_id = -1;
            m_trigger_id_2 = -1;
        }
    }
}
