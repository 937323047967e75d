/*
 * Stage-editor camera. Each LateUpdate, it sets the orthographic size from a cell count that the
 * mouse wheel changes, and forwards left-button painting on grid blocks to the StageEditor. The
 * right button drags the view, and the middle button recenters it. Picking casts a ray from the
 * mouse onto Default-layer colliders and converts the hit into a block row and column.
 */
using UnityEngine;

namespace CylaNo
{
    public class StageEditorCamera : MonoBehaviour
    {
        public GameObject m_pick_panel = null;
        /// <summary>
        /// Number of grid cells that fit across the view's width. It is kept between 2 and 50.
        /// </summary>
        public float m_row_cnt = 10;
        public StageEditor m_stage = null;

        private bool m_mouse_0_pressing = false;
        private bool m_mouse_1_pressing = false;
        private Vector3 m_start_cam_pos = Vector3.zero;
        private Vector3 m_start_mouse_pos = Vector3.zero;

        private void Awake()
        {
            GameSystem.AddGameEvent( "IngameSceneLoaded", OnIngameSceneLoaded );
            m_stage.m_camera = this;
        }
        private void OnDestroy()
        {
            GameSystem.RemoveGameEvent( "IngameSceneLoaded", OnIngameSceneLoaded );
        }
        private void OnEnable()
        {
            m_pick_panel.SetActive( false );
            // The pick panel stays hidden for the first second after the camera is enabled.
            GameSystem.Get().ReserveAction(1.0f, () =>
            {
                if (null != m_pick_panel)
                    m_pick_panel.SetActive( true );
            });
        }

        private void OnIngameSceneLoaded( UnityEngine.Object param )
        {
        }

        private void LateUpdate()
        {
            if (Input.GetMouseButtonDown( 2 )) // center
            {
                transform.position = Vector3.zero;
                m_mouse_1_pressing = false;
            }

            Camera cam = GetComponent<Camera>();
            // The width is 2·size·aspect = grid_size·m_row_cnt. For example, with grid 1, 10 cells
            // and aspect 2, the size is 2.5, which gives 5 units of height and 10 of width.
            cam.orthographicSize = Setting.m_grid_size * ( m_row_cnt / cam.aspect ) * 0.5f;

            // This clamp runs after the size is set, so a wheel change shows on the next frame.
            m_row_cnt = Mathf.Clamp( m_row_cnt - Input.mouseScrollDelta.y, 2, 50 );


            if (Input.GetMouseButton( 0 ))
            {
                // While the left button is held, each frame that picks a valid block sends it to
                // the stage. Release is reported once, when the button goes up.
                if (GetMousePickPoint( out Vector3 pos ) 
                    && m_stage.GetBlockCoord( pos, out int row, out int column ))
                {
                    m_stage.OnMousePressing( row, column );
                    m_mouse_0_pressing = true;
                }
            }
            else if (m_mouse_0_pressing)
            {
                m_stage.OnMouseRelease();
                m_mouse_0_pressing = false;
            }


            // right : drag
            if (Input.GetMouseButtonDown( 1 ))
            {
                m_start_cam_pos = transform.position;
                if (GetMousePickPoint( out m_start_mouse_pos ))
                    m_mouse_1_pressing = true;
            }
            else if (Input.GetMouseButtonUp( 1 ))
            {
                m_mouse_1_pressing = false;
            }
            else if (Input.GetMouseButton( 1 ) && m_mouse_1_pressing)
            {
                if (GetMousePickPoint( out Vector3 mouse_pos ))
                {
                    // The current hit is cast from the moved camera, so subtracting the camera's
                    // own displacement gives the cursor's world movement. For example, if the
                    // cursor moves 2 units right, the camera goes 2 left and the ground stays
                    // under the cursor.
                    Vector3 move = mouse_pos - m_start_mouse_pos - ( transform.position - m_start_cam_pos );
                    transform.position = m_start_cam_pos - move;
                }
            }
        }

        bool GetMousePickPoint( out Vector3 pos )
        {
            Ray ray = GetComponent<Camera>().ScreenPointToRay( Input.mousePosition );
            // The ray reaches at most 1000 units and uses layer mask 1, the Default layer.
            if (Physics.Raycast( ray, out RaycastHit hit, 1000, 1 ))
            {
                pos = hit.point;
                return true;
            }
            pos = Vector3.zero;
            return false;
        }
        private void OnDrawGizmos()
        {
            Camera cam = GetComponent<Camera>();
            // The size is recomputed here too, so the view also matches m_row_cnt in the editor
            // outside play mode.
            cam.orthographicSize = Setting.m_grid_size * ( m_row_cnt / cam.aspect ) * 0.5f;
        }
    }
}
