/*
 * Letterboxes a full-width RectTransform when the screen is wider than the 9:16 target, by
 * insetting its left and right edges equally. It also converts screen pixel positions into a 1080
 * by 1920 GUI space centred on the screen, which UIMove uses. Awake records the full width and
 * adjusts once. Update repeats this every frame only while m_update is set.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  public class UIAdjustTM_ScreenAspect : MonoBehaviour
  {
    public bool m_update = false;

    /// <summary>
    /// Width over height: 9/16 = 0.5625, a portrait target.
    /// </summary>
    public static float m_target_aspect = 9.0f / 16.0f;

    RectTransform m_rect_tm;
    float m_origin;

    void Awake() 
    {
      m_rect_tm   = GetComponent<RectTransform>();
      // Width before any inset, used as the full width when computing margins.
      m_origin    = m_rect_tm.rect.width;

      AdjustTM();
    }

    void Update()
    {
      if( false == m_update )
      { // 테스트 리사이징 할 때만 실행하세요.
        return;
      }

      m_origin  = m_rect_tm.rect.width;

      // The rect already has the inset applied, so adding the left offset and subtracting the
      // right one recovers the full width, e.g. 455.6 + 312.2 - (-312.2) ≈ 1080.
      m_origin    += m_rect_tm.offsetMin.x;
      m_origin    += -m_rect_tm.offsetMax.x;

      AdjustTM();
    }

    void AdjustTM()
    {
      // With letterboxing off, the offsets are left as they are.
      if( false == Setting.m_use_letter_box )
      {
        return;
      }

      var min_offset  = m_rect_tm.offsetMin;
      var max_offset  = m_rect_tm.offsetMax;

      var screen_aspect = (float)(Screen.width) / (float)(Screen.height);

      // The 0.001 tolerance keeps nearly equal aspects from producing a tiny margin.
      if( m_target_aspect < (screen_aspect - 0.001f) )
      {
        // Example: full width 1080 on a 4:3 screen (1.333) gives ratio 0.421875, visible width
        // 455.6 and a margin of 312.2 on each side.
        var ratio     = m_target_aspect / screen_aspect;
        var width     = m_origin * ratio;
        var margin    = ( m_origin - width ) * 0.5f;

        min_offset.x  = margin;
        max_offset.x  = -margin;
      }
      else
      {
        min_offset.x  = 0.0f;
        max_offset.x  = 0.0f;
      }

      m_rect_tm.offsetMin = min_offset;
      m_rect_tm.offsetMax = max_offset;
    }

    //-----------------------------------------------
    // input position coordinates are screen coordinate space.
    //-----------------------------------------------
    public static void ToGUIPosition( ref Vector3 pos )
    {
      // Only x and y are converted; z passes through unchanged.
      var tmp = Vector2.zero;

      tmp.x = pos.x;
      tmp.y = pos.y;

      ToGUIPosition( ref tmp );

      pos.x = tmp.x;
      pos.y = tmp.y;
    }
    
    /// <summary>
    /// Moves the origin to the screen centre and scales to 1080 by 1920 units. It then stretches
    /// whichever axis exceeds the target aspect, so the result matches the letterboxed 9:16 area.
    /// On a 1920 by 1080 screen, x is multiplied by about 3.16, so pixel (1920,540) maps to about
    /// (1707,0).
    /// </summary>
    public static void ToGUIPosition( ref Vector2 pos )
    {
      pos.x -= Screen.width * 0.5f;
      pos.y -= Screen.height * 0.5f;

      pos.x *= 1080.0f / (float)Screen.width;
      pos.y *= 1920.0f / (float)Screen.height;
      
      var screen_aspect = (float)Screen.width / (float)Screen.height;

      if( m_target_aspect < screen_aspect )
      {
        pos.x *= screen_aspect / m_target_aspect;
      }
      else if( m_target_aspect > screen_aspect )
      {
        // Screens taller than the target stretch y instead; equal aspects scale neither axis.
        pos.y *= m_target_aspect / screen_aspect;
      }
    }

  } // class UIAdjustTM_ScreenAspect

} // namespace CylaNo
