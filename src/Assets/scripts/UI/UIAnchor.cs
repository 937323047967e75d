/*
 * Places a transform's local x and y relative to the edges of a camera view that spans plus or
 * minus the aspect horizontally and plus or minus 1 vertically. It runs in edit mode as well as
 * play mode. LateUpdate applies the chosen anchors every frame, and OnEnable applies them at once.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  [ExecuteInEditMode]
  public class UIAnchor : MonoBehaviour
  {
    public Camera m_camera;

    public Type.EAnchorHorz m_anchor_x;

    [Range(-1.0f, 1.0f)]
    public float m_pos_x = 0.0f;

    public Type.EAnchorVert m_anchor_y;
    
    [Range(-1.0f, 1.0f)]
    public float m_pos_y = 0.0f;
    
    Transform m_transform;

    void OnEnable()
    {
      LateUpdate();
    }

    void LateUpdate()
    {
      // Without a camera the position is left untouched.
      if( null == m_camera )
      {
        return;
      }

      if( null == m_transform )
      {
        m_transform = transform;
      }

      // z is kept as it is; only x and y are anchored.
      var pos = transform.localPosition;

      switch( m_anchor_x )
      {
      case Type.EAnchorHorz.Center:
        pos.x = m_pos_x;
        break;
      
      case Type.EAnchorHorz.Left:
        // Example: aspect 0.5625 and m_pos_x 0.1 gives x = -0.4625, just inside the left edge.
        pos.x = m_pos_x - m_camera.aspect;
        break;

      case Type.EAnchorHorz.Right:
        pos.x = m_pos_x + m_camera.aspect;
        break;
      }

      switch( m_anchor_y )
      {
      case Type.EAnchorVert.Center:
        pos.y = m_pos_y;
        break;
      
      case Type.EAnchorVert.Top:
        // Top and bottom edges sit at plus and minus 1 regardless of aspect.
        pos.y = m_pos_y + 1.0f;
        break;

      case Type.EAnchorVert.Bottom:
        pos.y = m_pos_y - 1.0f;
        break;
      }

      transform.localPosition = pos;
    }

  } // class UIAnchor

} // namespace CylaNo
