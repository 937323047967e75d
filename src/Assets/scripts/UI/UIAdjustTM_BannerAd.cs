/*
 * Moves a UI element's anchored position by a fixed offset while game data shows either the no-ads
 * or the special-pack purchase, and puts it back at its starting position otherwise. Awake records
 * the start and subscribes to the "RemoveAds" game event. That event and OnEnable both reapply the
 * choice, and OnDestroy unsubscribes.
 */
using UnityEngine;

namespace CylaNo
{ // namespace CylaNo

  public class UIAdjustTM_BannerAd : MonoBehaviour
  {
    Vector2 m_origin      = Vector2.zero;
    Vector2 m_no_ads_pos  = Vector2.zero;

    public Vector2 m_no_ads_offset = Vector2.zero;

    RectTransform m_rect_tm;

    void Awake()
    {
      GameSystem.AddGameEvent( "RemoveAds", OnRemoveAds );

      m_rect_tm     = GetComponent<RectTransform>();
      // Captured once, so the layout position at Awake is the baseline for both states.
      m_origin      = m_rect_tm.anchoredPosition;
      m_no_ads_pos  = m_origin + m_no_ads_offset;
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
      // Does nothing until a game system exists.
      if( null == GameSystem.Get() )
      {
        return;
      }

      m_rect_tm.anchoredPosition = (GameData.Get().m_iap_no_ads || GameData.Get().m_iap_special_pack) ? m_no_ads_pos : m_origin;
    }

  } // class UIAdjustTM_BannerAd

} // namespace CylaNo
