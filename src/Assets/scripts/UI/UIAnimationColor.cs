/*
 * Fades an Image's colour toward an enter colour when the object is enabled, and toward a leave
 * colour when OnLeave is called, using unscaled time. Each start records the current colour as the
 * blend origin. Update then advances a TimeProgress and lerps by its progress rate. A duration
 * under 0.001 sets the target colour at once.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  public class UIAnimationColor : MonoBehaviour
  {
    [Range(0.0f, 1.0f)]
    public float m_enter_time           = 0.2f;
    [Range(0.0f, 1.0f)]
    public float m_leave_time           = 0.2f;

    public Color m_enter_color          = Color.white;
    public Color m_leave_color          = Color.clear;

    Image m_image                       = null;

    TimeProgress m_lerp_tp              = new TimeProgress();

    Color m_from_color                  = Color.clear;
    Color m_to_color                    = Color.clear;

    void Awake()
    {
      m_image                           = GetComponent<Image>();
      if( null == m_image )
      {
        Debug.LogWarning( "UIAnimationColor.Awake : ( null == m_image ) " + gameObject.name );
      }
    }

    void OnEnable()
    {
      OnEnter();
    }

    void OnEnter()
    {
      m_lerp_tp.Init( m_enter_time );

      // A near-zero duration skips blending; the colour is set directly and the timer is advanced
      // past its limit.
      if( 0.001f > m_lerp_tp.GetLimitTime() )
      {
        m_image.color = m_enter_color;

        m_lerp_tp.Update( m_lerp_tp.GetLimitTime() + 1.0f );
        return;
      }

      // Starting from the current colour means a leave that interrupts an enter blends from
      // wherever the enter had reached.
      m_from_color = m_image.color;
      m_to_color   = m_enter_color;
    }

    public void OnLeave()
    {
      m_lerp_tp.Init( m_leave_time );

      if( 0.001f > m_lerp_tp.GetLimitTime() )
      {
        m_image.color = m_leave_color;

        m_lerp_tp.Update( m_lerp_tp.GetLimitTime() + 1.0f );
        return;
      }

      m_from_color = m_image.color;
      m_to_color   = m_leave_color;
    }

    void Update()
    {
      if( false == m_lerp_tp.IsValid() )
      {
        return;
      }

      // Unscaled delta keeps fades running while the time scale is 0.
      m_lerp_tp.Update( Time.unscaledDeltaTime );

      var ratio = m_lerp_tp.GetProgressRate();

      // Caps the ratio at 1 so the final frame lands exactly on the target colour.
      if( 1.0f < ratio )
      {
        ratio = 1.0f;
      }

      m_image.color = Color.Lerp( m_from_color, m_to_color, ratio );
    }

  } // class UIAnimationColor

} // namespace CylaNo
