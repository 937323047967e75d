/*
 * Shows one of several per-language GameObjects, picked by the current language, and hides the
 * rest. The choice is re-applied on enable and whenever Setting.m_language differs from the
 * language last applied.
 */
using UnityEngine;
using System;

namespace CylaNo {
	[System.Serializable]
	public class L10NGameObjectProp {
		public GameObject m_eng;
		public GameObject m_fra;
		public GameObject m_ger;
		public GameObject m_kor;
		public GameObject m_jpn;
		public GameObject m_chs;
		public GameObject m_cht;
	}

	//##################################################################################
	//##################################################################################
	//##################################################################################

	public class L10NGameObject : MonoBehaviour {
		// public
		public L10NGameObjectProp m_prop = new L10NGameObjectProp();

		// private
		private SystemLanguage m_language = SystemLanguage.Unknown;

		/// <summary>
		/// Re-applies on every enable, so a language change made while the object was inactive
		/// shows up at once.
		/// </summary>
		private void OnEnable() {
			Apply();
		}

		private void Update() {
			// Polled each frame; Apply returns before recording the language while GameSystem is
			// missing, so it is retried until then.
			if(m_language != Setting.m_language) {
				Apply();
			}
		}

		private void Apply() {
			if(null == GameSystem.Get()) return;

			m_language = Setting.m_language;

			// All objects are hidden before any is shown, so an object assigned to several
			// languages stays active when any of them matches; with a language not listed, all of
			// them remain hidden.
			Deactive(ref m_prop.m_eng);
			Deactive(ref m_prop.m_fra);
			Deactive(ref m_prop.m_ger);
			Deactive(ref m_prop.m_kor);
			Deactive(ref m_prop.m_jpn);
			Deactive(ref m_prop.m_chs);
			Deactive(ref m_prop.m_cht);

			// active :
			Active(ref m_prop.m_eng, SystemLanguage.English);
			Active(ref m_prop.m_fra, SystemLanguage.French);
			Active(ref m_prop.m_ger, SystemLanguage.German);
			Active(ref m_prop.m_kor, SystemLanguage.Korean);
			Active(ref m_prop.m_jpn, SystemLanguage.Japanese);
			Active(ref m_prop.m_chs, SystemLanguage.ChineseSimplified);
			Active(ref m_prop.m_cht, SystemLanguage.ChineseTraditional);
		}

		private void Deactive(ref GameObject target) {
			if(null != target) {
				target.SetActive(false);
			}
		}

		/// <summary>
		/// Activates the target when the current language equals either given language; null
		/// targets are skipped.
		/// </summary>
		private void Active(ref GameObject target, SystemLanguage language, SystemLanguage language_sub = SystemLanguage.Unknown) {
			if(null != target) {
				if(m_language == language || m_language == language_sub) {
					target.SetActive(true);
				}
			}
		}
	}
}
