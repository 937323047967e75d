/*
 * Turns pointer events into callbacks. Down, up, drag and drag end are forwarded to the matching
 * delegate when it is set. A release within m_click_distance pixels of the press point also counts
 * as a click. Each press increments EventID, so listeners can tell which press a later click or
 * drag belongs to.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

namespace CylaNo
{ // namespace CylaNo

  public class UITriggerDrag : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler
  {
    // 누른 곳에서 이 거리(픽셀) 안에서 떼면 클릭.
    public float m_click_distance       = 20.0f;

    public Action<Vector2> m_point_down_action;
    public Action<Vector2> m_point_up_action;
    public Action<Vector2> m_click_action;
    public Action<PointerEventData> m_drag_action;
    public Action<PointerEventData> m_drag_end_action;

    // 누를 때마다 바뀌는 번호. 한 번 누르는 동안의 클릭과 드래그를 묶는다.
    int m_event_id                      = 0;

    Vector2 m_down_pos                  = Vector2.zero;

    public int EventID
    {
      get
      {
        return m_event_id;
      }
    }

    public void OnPointerDown( PointerEventData event_data )
    {
      // Incremented before the down callback runs, so that callback already sees the new EventID.
      ++m_event_id;
      m_down_pos = event_data.position;

      if( null != m_point_down_action )
      {
        m_point_down_action( event_data.position );
      }
    }

    public void OnPointerUp( PointerEventData event_data )
    {
      if( null != m_point_up_action )
      {
        m_point_up_action( event_data.position );
      }

      // The up callback runs before the click. The distance test is inclusive: a press at (100,
      // 100) released at (112, 116) is exactly 20 pixels away and still counts as a click. A drag
      // that ends near its starting point also counts as a click.
      if( m_click_distance >= Vector2.Distance( m_down_pos, event_data.position ) )
      {
        if( null != m_click_action )
        {
          m_click_action( event_data.position );
        }
      }
    }

    public void OnDrag( PointerEventData event_data )
    {
      if( null != m_drag_action )
      {
        m_drag_action( event_data );
      }
    }

    public void OnEndDrag( PointerEventData event_data )
    {
      if( null != m_drag_end_action )
      {
        m_drag_end_action( event_data );
      }
    }

  } // class UITriggerDrag

} // namespace CylaNo
