/*
 * Keeps a UI Text's font in step with the selected language. It swaps in the font that the
 * localization system provides and falls back to the font the Text had at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo {
	public class L10NFont : MonoBehaviour {
		// private
		private SystemLanguage m_language = SystemLanguage.Unknown;
		private Text m_target;
		private Font m_font_default;

		private void Awake() {
			m_target = GetComponent<Text>();
			if(null != m_target) {
				// Captured once, before any Apply, so it is the design-time font used whenever no
				// localized font exists.
				m_font_default = m_target.font;

				// debug :
				if(FontStyle.Normal != m_target.fontStyle) {
					// Any style other than Normal is reset and logged with the object and parent
					// names.
					m_target.fontStyle = FontStyle.Normal;
					Debug.LogError("L10NFont.Awake ( FontStyle.Normal != m_target.fontStyle ) : " + this.gameObject.name + "  " + (this.gameObject.transform.parent ? this.gameObject.transform.parent.gameObject.name : ""));
				}
			}

			Apply();
		}

		private void OnEnable() {
			Apply();
		}

		private void Update() {
			// Polled every frame; Apply records m_language only after its guards pass, so until
			// GameSystem exists it is retried each frame.
			if(m_language != Setting.m_language) {
				Apply();
			}
		}

		private void Apply() {
			if(null == GameSystem.Get()) return;
			if(null == m_target) return;

			m_language = Setting.m_language;

			Font font = GameSystem.Get().L10n.GetFont(m_language);
			if(null != font) {
				m_target.font = font;
				return;
			}

			m_target.font = m_font_default;
		}
	}
}
