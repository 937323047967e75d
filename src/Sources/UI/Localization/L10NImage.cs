/*
 * Swaps an Image's sprite to the one set for the current language. It re-applies on enable and
 * whenever Setting.m_language changes from the value last applied.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace CylaNo {
	[System.Serializable]
	public class L10NImageProp {
		public Sprite m_eng;
		public Sprite m_fra;
		public Sprite m_ger;
		public Sprite m_kor;
		public Sprite m_jpn;
		public Sprite m_chs;
		public Sprite m_cht;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class L10NImage : MonoBehaviour {
		// public
		public L10NImageProp m_prop = new L10NImageProp();

		// private
		private SystemLanguage m_language = SystemLanguage.Unknown;
		/// <summary>
		/// Looked up once in Awake; if there is no Image, Apply returns before recording the
		/// language, so Update calls it every frame.
		/// </summary>
		private Image m_target;

		private void Awake() {
			m_target = GetComponent<Image>();
		}

		private void OnEnable() {
			Apply();
		}

		private void Update() {
			if(m_language != Setting.m_language) {
				Apply();
			}
		}

		private void Apply() {
			if(null == GameSystem.Get()) return;
			if(null == m_target) return;

			m_language = Setting.m_language;

			Sprite sprite = null;
			switch(m_language) {
			case SystemLanguage.English: { sprite = m_prop.m_eng; } break;
			case SystemLanguage.French: { sprite = m_prop.m_fra; } break;
			case SystemLanguage.German: { sprite = m_prop.m_ger; } break;
			case SystemLanguage.Korean: { sprite = m_prop.m_kor; } break;
			case SystemLanguage.Japanese: { sprite = m_prop.m_jpn; } break;
			case SystemLanguage.ChineseSimplified: { sprite = m_prop.m_chs; } break;
			case SystemLanguage.ChineseTraditional: { sprite = m_prop.m_cht; } break;
			// Any other language, Unknown included, falls back to the English sprite; an
			// unassigned sprite sets the Image's sprite to null.
			default: { sprite = m_prop.m_eng; } break;
			}
			m_target.sprite = sprite;
		}
	}
}
