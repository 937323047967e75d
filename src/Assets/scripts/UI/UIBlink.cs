/*
 * Pulses the alpha of an Image with a sine wave while m_blink is on, keeping the RGB colour it had
 * at Awake. Alpha returns to 0 when blinking stops or the component is disabled.
 */
using UnityEngine;

using UnityEngine.UI;

namespace CylaNo
{ // namespace CylaNo

  public class UIBlink : MonoBehaviour
  {
    public float m_blink_speed                  = 10.0f;
    public float m_intensity                    = 0.5f;
    public bool m_blink                         = false;

    [System.NonSerialized]
    public Image m_image                        = null;

    Color m_color                               = UnityEngine.Color.white;

    public bool Blink
    {
      get { return m_blink; }
      set { m_blink = value; }
    }

    void Awake()
    {
      m_image             = this.gameObject.GetComponent<Image>();
      if( null != m_image )
      {
        m_color           = m_image.color;
        // Starts invisible; only alpha is animated afterwards.
        m_color.a         = 0.0f;
      }
    }

    void OnDisable()
    {
      m_color.a           = 0.0f;
      m_image.color       = m_color;
    }

    void Update()
    {
      if( m_blink )
      {
        // Maps the sine from -1..1 to 0..1, then scales by intensity, so intensity 0.5 swings
        // alpha between 0 and 0.5. Speed 10 gives one cycle about every 0.63 s of scaled time.
        m_color.a         = ( ( ( Mathf.Sin( Time.time * m_blink_speed ) ) +1.0f ) * 0.5f ) * m_intensity;
        m_image.color     = m_color;
      }
      else if( 0.0f != m_color.a )
      {
        // Writes alpha 0 only once after blinking stops, not every frame.
        m_color.a         = 0.0f;
        m_image.color     = m_color;
      }
    }

  } // class UIBlink

} // namespace CylaNo
