/*
 * Runs enter and leave transitions for a group of UIAnimation components, each with its own clip
 * names and start delay. OnEnter and OnLeave select the clip on every entry and restart one
 * coroutine. That coroutine waits a pre-delay, starts each entry once its delay has passed, waits
 * a post-delay, then runs the caller's done action and any one-shot extra action. Active
 * sub-players are started the same way but without a done action.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CylaNo
{ // namespace CylaNo

  /// <summary>
  /// One animated element: its clip names and delays. m_done exists only at runtime and marks that
  /// Play was already called in the current transition.
  /// </summary>
  [System.Serializable]
  public class UIAnimationPlayerProp
  {
    public UIAnimation m_ui_anim        = null;

    public string m_enter_anim          = string.Empty;
    public string m_leave_anim          = string.Empty;

    [Range(0.0f, 5.0f)]
    public float m_enter_delay          = 0.0f;

    [Range(0.0f, 5.0f)]
    public float m_leave_delay          = 0.0f;

    [System.NonSerialized]
    public bool m_done                  = false;

  } // class UIAnimationPlayerProp

  public class UIAnimationPlayer : MonoBehaviour
  {
    /// <summary>
    /// Wait after the last entry starts, before the callbacks run; clip lengths are not waited for.
    /// </summary>
    [Range(0.0f, 0.2f)]
    public float m_enter_post_delay = 0.1f;

    [Range(0.0f, 0.2f)]
    public float m_leave_post_delay = 0.2f;

    /// <summary>
    /// Wait before any entry delay starts counting.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float m_enter_pre_delay  = 0.0f;

    [Range(0.0f, 1.0f)]
    public float m_leave_pre_delay  = 0.0f;

    public List<UIAnimationPlayer> m_sub_anim_player    = new List<UIAnimationPlayer>();
    public List<UIAnimationPlayerProp> m_anim_prop      = new List<UIAnimationPlayerProp>();

    /// <summary>
    /// Non-null while a transition runs, which is what IsPlaying reports.
    /// </summary>
    Coroutine m_coroutine               = null;

    public Action m_done_extra          = null;

    public bool IsPlaying
    {
      get
      {
        return null != m_coroutine;
      }
    }

    void OnDisable()
    {
      if( null != m_coroutine )
      {
        // Clearing the handle keeps IsPlaying false; the done action of an interrupted transition
        // never runs, and the extra action is dropped.
        StopCoroutine( m_coroutine );
        m_coroutine = null;
      }
      
      m_done_extra = null;
    }

    /// <summary>
    /// The extra action runs once, after the next completed transition, and is then cleared.
    /// </summary>
    public void ExtraDoneAction( Action done_action )
    {
      m_done_extra = done_action;
    }

    public void OnEnter( Action done_action = null )
    {
      for( int i = 0; i < m_anim_prop.Count; ++i )
      {
        var anim_inst       = m_anim_prop[i];

        // Reset so the coroutine starts every entry again.
        anim_inst.m_done    = false;

        // Stopping first clears the clip state, so SetAnim does not snap back to the rest pose; it
        // just samples frame 0 of the new clip.
        anim_inst.m_ui_anim.Stop( false );
        anim_inst.m_ui_anim.SetAnim( anim_inst.m_enter_anim );
      }

      if( null != m_coroutine )
      {
        // Restarting cancels any running transition, and that transition's done action is dropped.
        StopCoroutine( m_coroutine );
      }

      m_coroutine = StartCoroutine( _Play( true, done_action ) );

      if( null != m_sub_anim_player )
      {
        for( int i = 0; i < m_sub_anim_player.Count; ++i )
        {
          var player = m_sub_anim_player[i];

          // Inactive sub-players are skipped, because Unity cannot start a coroutine on an
          // inactive object.
          if( false == player.gameObject.activeSelf )
          {
            continue;
          }

          // Sub-players get no done action; only this player's own timing notifies the caller.
          player.OnEnter( null );
        }
      }
    }

    public void OnLeave( Action done_action )
    {
      for( int i = 0; i < m_anim_prop.Count; ++i )
      {
        var anim_inst       = m_anim_prop[i];

        anim_inst.m_done    = false;

        anim_inst.m_ui_anim.Stop( false );
        anim_inst.m_ui_anim.SetAnim( anim_inst.m_leave_anim );
      }

      if( null != m_coroutine )
      {
        StopCoroutine( m_coroutine );
      }

      m_coroutine = StartCoroutine( _Play( false, done_action ) );

      if( null != m_sub_anim_player )
      {
        for( int i = 0; i < m_sub_anim_player.Count; ++i )
        {
          var player = m_sub_anim_player[i];

          if( false == player.gameObject.activeSelf )
          {
            continue;
          }

          player.OnLeave( null );
        }
      }

    }

    IEnumerator _Play( bool enter, Action done_action )
    {
      yield return new WaitForSecondsRealtime( enter ? m_enter_pre_delay : m_leave_pre_delay );

      float elapsed_time = 0.0f;
      
      while( true )
      {
        // Time is counted after the pre-delay, so entry delays are relative to it, e.g. a
        // pre-delay of 0.2 and an entry delay of 0.3 start that entry about 0.5 s after OnEnter.
        elapsed_time += Time.unscaledDeltaTime;

        bool all_done   = true;

        for( int i = 0; i < m_anim_prop.Count; ++i )
        {
          var anim_inst = m_anim_prop[i];
          if( anim_inst.m_done )
          {
            continue;
          }

          var delay = enter ? anim_inst.m_enter_delay : anim_inst.m_leave_delay;
          // An entry that is not yet due keeps the loop running for another frame.
          if( delay > elapsed_time )
          {
            all_done = false;
            continue;
          }

          // Marked done so that each entry's Play runs once per transition.
          anim_inst.m_done = true;
          anim_inst.m_ui_anim.Play();
        }

        if( all_done )
        {
          break;
        }

        yield return null;
      }

      yield return new WaitForSecondsRealtime( enter ? m_enter_post_delay : m_leave_post_delay );

      // Cleared before the callbacks, so IsPlaying already reads false and a callback can start a
      // new transition.
      m_coroutine = null;

      if( null != done_action )
      {
        done_action();
      }

      if( null != m_done_extra )
      {
        m_done_extra();
        m_done_extra = null;
      }
    }

  } // class UIAnimationPlayer

} // namespace CylaNo
