/*
 * Scrolls a texture on an Image's material by raising two float properties at a constant rate
 * using unscaled time. Awake reads the starting values, Update adds m_scroll times delta every
 * frame, and OnDestroy writes the starting values back.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  public class UIScrollUV : MonoBehaviour
  {
    public Image m_target                   = null;
    public Vector2 m_scroll                 = Vector2.zero;

    Vector2 m_tex_offset_origin             = Vector2.zero;
    Vector2 m_tex_offset                    = Vector2.zero;

    void Awake()
    {
      if( null == m_target )
      {
        // Falls back to the Image on this object.
        m_target = gameObject.GetComponent<Image>();
      }
      
      if( null != m_target.material )
      {
        m_tex_offset_origin.x = m_target.material.GetFloat( "_TexOffsetX" );
        m_tex_offset_origin.y = m_target.material.GetFloat( "_TexOffsetY" );
        m_tex_offset = m_tex_offset_origin;
      }
    }

    void OnDestroy()
    {
      if( null != m_target.material )
      {
        // Graphic.material is not instanced, so the scrolling writes change that material itself;
        // restoring undoes them when this component goes away.
        m_target.material.SetFloat( "_TexOffsetX", m_tex_offset_origin.x );
        m_target.material.SetFloat( "_TexOffsetY", m_tex_offset_origin.y );
      }
    }
    
    void Update()
    {
      _Update( Time.unscaledDeltaTime );
    }

    void _Update( float delta_time )
    {
      if( null != m_target.material )
      {
        // Example: scroll (0.1,0) over 2 s adds 0.2 to x.
        m_tex_offset    += ( m_scroll * delta_time );

        m_target.material.SetFloat( "_TexOffsetX", m_tex_offset.x );
        m_target.material.SetFloat( "_TexOffsetY", m_tex_offset.y );
      }
    }

  } // class UIScrollUV

} // namespace CylaNo
