/*
 * Plays AnimationClips on a hidden child object and copies the sampled transform onto this UI
 * element, scaled and added to the element's rest pose. Initialize creates the child with a
 * disabled Animation component that holds every clip. SetAnim picks a clip and applies its speed
 * and wrap mode. Play lets Update advance time with unscaled delta, and OnUpdate samples the clip.
 * Non-looping clips stop at their end and pass the clip name to the done callback. Initialization
 * is lazy: Awake, Update, IsPlaying or SetAnim, whichever runs first, performs it.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  /// <summary>
  /// Per-clip settings; SetAnim copies the speed and wrap mode onto the clip's AnimationState.
  /// </summary>
  [System.Serializable]
  public class AnimationData
  {
    public AnimationClip m_animation    = null;

    [Range(0.1f, 10.0f)]
    public float m_speed                = 1.0f;

    public WrapMode m_wrap_mode         = WrapMode.Once;
  }

  public class UIAnimation : MonoBehaviour
  {
    /// <summary>
    /// Multiplies the sampled offset and scale, e.g. 2 doubles the dummy's local position before
    /// the rest position is added.
    /// </summary>
    [Range(0.1f, 1000.0f)]
    public float m_anim_scale           = 1.0f;

    public bool m_anim_pos              = false;

    public bool m_anim_scl              = false;

    /// <summary>
    /// NonSerialized and false by default, so rotation is applied only when code sets it.
    /// </summary>
    [System.NonSerialized]
    public bool m_anim_rot              = false;

    public AnimationData[] m_anims      = null;

    /// <summary>
    /// Sampling target; clip curves write to this object's transform, never to this element's own
    /// transform directly.
    /// </summary>
    GameObject m_dummy                  = null;

    Transform m_dummy_tm                = null;

    Transform m_transform               = null;

    Animation m_anim                    = null;
    AnimationState m_anim_state         = null;

    System.Action<string> m_anim_done   = null;

    bool m_initialized                  = false;
    bool m_playing                      = false;

    float m_elapsed                     = 0.0f;
    
    // local 좌표, 회전, 스케일 값은 animation 작동 후 초기화 되기 때문에 저장해 놓는다.
    Vector3 m_local_pos                 = Vector3.zero;
    Vector3 m_local_scl                 = Vector3.one;

    void Initialize()
    {
      // Any UITrigger on the same object is initialized first.
      var trigger = GetComponent<UITrigger>();
      if( null != trigger )
      {
        trigger.Initialize();
      }

      m_initialized       = true;

      m_transform         = transform;
      // Rest pose saved before any sampling; OnUpdate adds to it and Stop(true) restores it.
      m_local_pos         = transform.localPosition;
      m_local_scl         = transform.localScale;

      m_dummy             = new GameObject( "ui_anim" );
      m_dummy_tm          = m_dummy.transform;

      m_anim              = m_dummy.AddComponent<Animation>();
      // Disabled and not auto-playing, so the component never advances time itself; time is driven
      // only through SampleAnimation in OnUpdate.
      m_anim.enabled      = false;
      m_anim.playAutomatically = false;
      m_anim.cullingType  = AnimationCullingType.AlwaysAnimate;

      for( int i = 0; i < m_anims.Length; ++i )
      {
        // Clips are registered under their asset name, which SetAnim uses as the lookup key.
        m_anim.AddClip( m_anims[i].m_animation, m_anims[i].m_animation.name );
      }

      // Parented under this element, so it is destroyed along with it.
      m_dummy_tm.SetParent( m_transform );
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
      if( m_playing )
      {
        // Re-samples at the current time so a re-enabled element shows the right pose at once.
        OnUpdate( 0.0f );
      }
    }

    void Update()
    {
      if( false == m_initialized )
      {
        Initialize();
      }

      if( m_playing )
      {
        // Unscaled delta keeps the animation running when the time scale is 0.
        OnUpdate( Time.unscaledDeltaTime );
      }
    }

    public void OnUpdate( float delta_time )
    {
      if( null == m_anim_state )
      {
        return;
      }

      // Speed scales time, e.g. speed 2 with a 0.016 s frame advances 0.032.
      m_elapsed += ( m_anim_state.speed * delta_time );

      if( WrapMode.Loop == m_anim_state.wrapMode )
      { // loop
        // Removes whole lengths, e.g. length 1.0 and elapsed 2.3 leaves 0.3.
        for( ; m_elapsed > m_anim_state.length; )
        {
          m_elapsed -= m_anim_state.length;
        }
      }

      m_anim_state.clip.SampleAnimation( m_dummy, m_elapsed );

      if( m_anim_pos )
      {
        // Example: dummy offset (0,10,0), scale 2 and rest (5,0,0) gives (5,20,0).
        var pos = m_dummy_tm.localPosition * m_anim_scale;
        pos     += m_local_pos;

        m_transform.localPosition = pos;
      }

      if( m_anim_scl )
      {
        // Multiplies component-wise by the rest scale, so a dummy scale of 1 with m_anim_scale 1
        // leaves the rest scale unchanged.
        var scl   = m_dummy_tm.localScale * m_anim_scale;

        scl.x *= m_local_scl.x;
        scl.y *= m_local_scl.y;
        scl.z *= m_local_scl.z;

        m_transform.localScale = scl;
      }

      if( m_anim_rot )
      {
        // Rotation is copied directly, with neither the scale nor a rest rotation applied.
        m_transform.localRotation = m_dummy_tm.localRotation;
      }

      if( WrapMode.Loop != m_anim_state.wrapMode )
      { // not loop
        if( m_elapsed >= m_anim_state.length )
        {
          // Kept because Stop clears m_anim_state before the callback needs the clip name.
          var anim_state = m_anim_state;

          // Stop(false) leaves the last sampled pose in place.
          Stop( false );

          if( null != m_anim_done )
          {
            m_anim_done( anim_state.name );
          }
        }
      }
    }

    public void SetAnimDoneEvent( System.Action<string> anim_done )
    {
      m_anim_done = anim_done;
    }

    public bool IsPlaying()
    {
      if( false == m_initialized )
      {
        Initialize();
      }

      return m_playing;
    }

    public void Play( string name )
    {
      SetAnim( name );
      Play();
    }

    /// <summary>
    /// Only sets the flag; Update then advances the clip chosen by SetAnim from m_elapsed.
    /// </summary>
    public void Play()
    {
      m_playing = true;
    }

    public void SetAnim( string name )
    {
      if( false == m_initialized )
      {
        Initialize();
      }

      // Switching away from a selected clip first restores the rest pose.
      if( null != m_anim_state )
      {
        Stop( true );
      }

      // A null or empty name leaves nothing selected.
      if( string.IsNullOrEmpty( name ) )
      {
        return;
      }

      m_anim_state = m_anim[name];

      if( null != m_anim_state )
      {
        // Settings come from the first entry whose clip name matches; a clip with no match keeps
        // the state's existing values.
        for( int i = 0; i < m_anims.Length; ++i )
        {
          if( m_anims[i].m_animation.name.Equals( name ) )
          {
            m_anim_state.speed    = m_anims[i].m_speed;
            m_anim_state.wrapMode = m_anims[i].m_wrap_mode;
            
            break;
          }
        }
      }

      // Samples time 0 right away so the first frame shows even before Play.
      OnUpdate( 0.0f );
    }

    public void Stop( bool reset_tm )
    {
      if( false == m_initialized )
      {
        // Before initialization there is no state or rest pose to reset.
        return;
      }

      // With the state cleared, OnUpdate does nothing until SetAnim runs again.
      m_playing     = false;
      m_elapsed     = 0.0f;
      m_anim_state  = null;

      if( reset_tm )
      {
        if( m_anim_pos )
        {
          m_transform.localPosition = m_local_pos;
        }

        if( m_anim_scl )
        {
          m_transform.localScale = m_local_scl;
        }

        if( m_anim_rot )
        {
          m_transform.localRotation = Quaternion.identity;
        }
      }
    }

  } // class UIAnimation

} // namespace CylaNo
