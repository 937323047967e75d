/*
 * Hides the stage-order input field and the new-order image when it wakes, and provides UI
 * handlers, among them one that switches the screen to the native resolution stored in settings.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  public class UITest : MonoBehaviour
  {
    public GameObject m_banner_ad                             = null;

    public InputField m_input_field_stage_order               = null;
    public Text m_text_stage_order                            = null;

    public Image m_image_stage_new_order                      = null;
    public Text m_text_stage_new_order                        = null;

    void Awake()
    {
      // Hidden at start, so these widgets show only if something activates them later.
      m_input_field_stage_order.gameObject.SetActive( false );

      m_image_stage_new_order.gameObject.SetActive( false );
    }

    void OnDestroy()
    {
    }

    void OnEnable()
    {
      OnRemoveAds( null );
    }

    void Update()
    {
    }

    void OnRemoveAds( Object param )
    {
    }

    void OnGamePlayEnter( Object param )
    {
    }

    void OnGamePlayLeave( Object param )
    {
    }

    public void NativeResolution()
    {
      // The final true requests fullscreen at the native width and height.
      Screen.SetResolution( Setting.m_native_screen_width, Setting.m_native_screen_height, true );
    }

    public void ResetGameData()
    {
    }

    public void UnlockAll()
    {
    }

    public void OnStageOrderValueChanged( string unused )
    {
    }

    public void OnStageOrderChange()
    {
    }

  } // class UITest

} // namespace CylaNo
