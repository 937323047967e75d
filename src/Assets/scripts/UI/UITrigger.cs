/*
 * Gives a UI element press feedback and timed events. Pointer down shrinks the element to
 * m_press_scale of its rest scale, and pointer up restores the rest scale. Each enable restarts a
 * clock that fires every entry of m_enable_events once that entry's delay has passed. The rest
 * scale is captured once, either by Initialize or by Awake when Initialize has not been called.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace CylaNo
{ // namespace CylaNo

  public class UITrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
  {
    // 누르고 있는 동안의 스케일 비율.
    [Range(0.5f, 1.0f)]
    public float m_press_scale          = 0.9f;

    // 활성화된 뒤 m_delay 초가 지나면 발생하는 이벤트들.
    public List<DelayEvent> m_enable_events = new List<DelayEvent>();

    Transform m_transform               = null;

    // 누르기 전의 스케일.
    Vector3 m_local_scl                 = Vector3.one;

    bool m_initialized                  = false;
    bool m_pressing                     = false;

    float m_elapsed                     = 0.0f;

    public bool IsPressing
    {
      get
      {
        return m_pressing;
      }
    }

    /// <summary>
    /// Callers may run this before Awake. The flag then stops Awake from capturing the scale a
    /// second time.
    /// </summary>
    public void Initialize()
    {
      m_initialized       = true;

      m_transform         = transform;
      // Captured only once, so a scale that other code sets later is overwritten on the next
      // release.
      m_local_scl         = m_transform.localScale;
    }

    void Awake()
    {
      if( false == m_initialized )
      {
        Initialize();
      }
    }

    void OnEnable()
    {
      // Resetting the clock and every m_done flag lets the events fire again after each re-enable.
      m_elapsed = 0.0f;

      for( int i = 0; i < m_enable_events.Count; ++i )
      {
        m_enable_events[i].m_done = false;
      }
    }

    void OnDisable()
    {
      // 비활성화되면 떼는 이벤트를 받지 못하므로 여기서 뗀다.
      if( m_pressing )
      {
        // A disabled object receives no pointer up, so a press held while disabling would leave
        // the element shrunk. Passing null works because OnPointerUp ignores its argument.
        OnPointerUp( null );
      }
    }

    void Update()
    {
      // Unscaled time keeps the delays counting while the time scale is zero.
      m_elapsed += Time.unscaledDeltaTime;

      for( int i = 0; i < m_enable_events.Count; ++i )
      {
        var evt = m_enable_events[i];
        // An entry with m_delay 0.5 fires on the first Update where the clock reaches 0.5 s. A
        // delay of zero or less fires on the first Update after enable.
        if( evt.m_done || evt.m_delay > m_elapsed )
        {
          continue;
        }

        // The entry is marked before the invoke, so an entry with no event is still consumed and
        // no entry fires twice in one enable.
        evt.m_done = true;

        if( null != evt.m_event )
        {
          evt.m_event.Invoke();
        }
      }
    }

    public void OnPointerDown( PointerEventData event_data )
    {
      m_pressing = true;

      // With rest scale (1, 1, 1) and a press scale of 0.9, the element shows at 0.9. Scaling from
      // the stored value keeps repeated presses from compounding.
      m_transform.localScale = m_local_scl * m_press_scale;
    }

    public void OnPointerUp( PointerEventData event_data )
    {
      m_pressing = false;

      m_transform.localScale = m_local_scl;
    }

  } // class UITrigger

} // namespace CylaNo
