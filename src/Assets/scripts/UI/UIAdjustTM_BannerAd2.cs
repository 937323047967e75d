/*
 * Moves the four edges of a RectTransform by separate inspector offsets while game data shows
 * either the no-ads or the special-pack purchase, and restores the original edge offsets
 * otherwise. Awake records the original offsets, precomputes the shifted ones and subscribes to
 * the "RemoveAds" game event. That event and OnEnable reapply the choice, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  public class UIAdjustTM_BannerAd2 : MonoBehaviour
  {
    Vector2 m_origin_offset_min = Vector2.zero;
    Vector2 m_origin_offset_max = Vector2.zero;

    Vector2 m_no_ads_offset_min = Vector2.zero;
    Vector2 m_no_ads_offset_max = Vector2.zero;

    public float m_offset_left    = 0.0f;
    public float m_offset_right   = 0.0f;
    public float m_offset_top     = 0.0f;
    public float m_offset_bottom  = 0.0f;

    RectTransform m_rect_tm;

    void Awake()
    {
      GameSystem.AddGameEvent( "RemoveAds", OnRemoveAds );

      m_rect_tm             = GetComponent<RectTransform>();
      m_origin_offset_min   = m_rect_tm.offsetMin;
      m_origin_offset_max   = m_rect_tm.offsetMax;

      // offsetMin is the bottom-left corner, so the left and bottom offsets go here. A positive
      // left or bottom value moves that edge inward, e.g. left 10 and bottom 50 on (0,0) gives
      // (10,50).
      m_no_ads_offset_min   = m_origin_offset_min;
      m_no_ads_offset_min.x += m_offset_left;
      m_no_ads_offset_min.y += m_offset_bottom;

      // offsetMax is the top-right corner, so a positive right or top value moves that edge
      // outward.
      m_no_ads_offset_max   = m_origin_offset_max;
      m_no_ads_offset_max.x += m_offset_right;
      m_no_ads_offset_max.y += m_offset_top;
    }

    void OnDestroy()
    {
      GameSystem.RemoveGameEvent( "RemoveAds", OnRemoveAds );
    }

    void OnEnable()
    {
      OnRemoveAds( null );
    }

    void OnRemoveAds( Object param )
    {
      // Skips until a game system exists, leaving the current offsets in place.
      if( null == GameSystem.Get() )
      {
        return;
      }

      if( GameData.Get().m_iap_no_ads || GameData.Get().m_iap_special_pack )
      {
        m_rect_tm.offsetMin = m_no_ads_offset_min;
        m_rect_tm.offsetMax = m_no_ads_offset_max;
      }
      else
      {
        m_rect_tm.offsetMin = m_origin_offset_min;
        m_rect_tm.offsetMax = m_origin_offset_max;
      }
    }

  } // class UIAdjustTM_BannerAd2

} // namespace CylaNo
