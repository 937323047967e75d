/*
 * Flies a UI object to a goal transform. MoveFromUI starts from a given position plus a random
 * offset. MoveFromWorld projects a world point to the screen, converts it to GUI units and places
 * it through m_base_tm. Both set an optional wait and a travel time proportional to distance, then
 * activate the object. FixedUpdate waits, eases toward the goal with squared progress, and when
 * time runs out snaps to the goal and invokes m_done_event. The goal position is read on every
 * step.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CylaNo
{ // namespace CylaNo

  public class UIMove : MonoBehaviour
  {
    /// <summary>
    /// Seconds of travel per unit of distance, e.g. distance 4 at 0.5 takes 2 s.
    /// </summary>
    public float m_move_scale           = 0.5f;

    public Transform m_base_tm          = null;
    public Transform m_goal_tm          = null;

    Vector3 m_from_pos                  = Vector3.zero;
    Vector3 m_random_pos                = Vector3.zero;

    TimeProgress m_wait_tp              = new TimeProgress();
    TimeProgress m_move_tp              = new TimeProgress();

    /// <summary>
    /// Starts true so FixedUpdate stays idle until a move is requested.
    /// </summary>
    bool m_done                         = true;

    Transform m_transform               = null;

    public bool IsDone
    {
      get
      {
        return m_done;
      }
    }
    
    void OnDisable()
    {
      m_done = true;
    }
    
    // 물리 연산 약간씩 있긴 하니까...
    void FixedUpdate()
    {
      if( m_done )
      {
        return;
      }

      // While the wait timer returns true the object holds its position.
      if( m_wait_tp.Update( Time.fixedDeltaTime ) )
      {
        return;
      }

      if( m_move_tp.Update( Time.fixedDeltaTime ) )
      {
        var ratio   = m_move_tp.GetProgressRate();
        // Squaring gives an ease-in: at half the time the object has covered a quarter of the way.
        ratio       *= ratio;

        m_transform.position = Vector3.Lerp( m_from_pos, m_goal_tm.position + m_random_pos, ratio );
      }
      else
      {
        m_done                  = true;
        // The last step snaps exactly onto the target before the event fires.
        m_transform.position    = m_goal_tm.position + m_random_pos;
        
        if( null != m_done_event )
        {
          m_done_event.Invoke();
        }
      }
    }

    public void MoveFromUI( Vector3 from_pos, Vector3 random_pos, float wait_time = 0.0f )
    {
      m_done              = false;

      if( null == m_transform )
      {
        m_transform = GetComponent<Transform>();
      }

      // Keeps the object's current depth.
      from_pos.z          = m_transform.position.z;

      // Travel time comes from the start point before the random offset is added.
      var distance        = Vector3.Distance( from_pos, m_goal_tm.position ) * m_move_scale;

      m_wait_tp.Init( wait_time );
      m_move_tp.Init( distance );

      // The full offset applies at the start, but only its x, cut to a third, remains at the goal,
      // e.g. (30,60) starts 30,60 away and ends 10,0 away.
      random_pos.z        = 0.0f;

      m_transform.position = from_pos + random_pos;

      random_pos.y        = 0.0f;

      m_from_pos          = m_transform.position;
      m_random_pos        = random_pos * 0.333f;

      gameObject.SetActive( true );
    }

    public void MoveFromWorld( Vector3 from, float wait_time = 0.0f )
    {
      m_done              = false;

      if( null == m_transform )
      {
        m_transform = GetComponent<Transform>();
      }

      // World point to screen pixels, then to the centred GUI units used for local positions.
      var from_pos        = GameCamera.Get().Camera.WorldToScreenPoint( from );
      UIAdjustTM_ScreenAspect.ToGUIPosition( ref from_pos );

      from_pos.z          = m_transform.localPosition.z;

      // Setting the base's local position and copying its world position turns GUI units into a
      // world start point.
      m_base_tm.localPosition = from_pos;

      m_transform.position = m_base_tm.position;

      m_from_pos          = m_transform.position;

      var distance        = Vector3.Distance( m_from_pos, m_goal_tm.position ) * m_move_scale;

      m_wait_tp.Init( wait_time );
      m_move_tp.Init( distance );

      gameObject.SetActive( true );
    }

    public UnityEvent m_done_event ;
  } // class UIMove

} // namespace CylaNo
