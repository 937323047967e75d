/*
 * Fills a UI Text with the localized string for m_id in the current language. It refreshes on
 * enable, on a language change and when a new id is set through the public Apply.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CylaNo {
	public class L10NText : MonoBehaviour {
		// public
		public int m_id = 0;

		// private
		private SystemLanguage m_language = SystemLanguage.Unknown;
		private Text m_target;

		private void Awake() {
			m_target = GetComponent<Text>();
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

			// zero :
			if(0 == m_id) return;

			// Recorded only after the id check, so an id of 0 leaves the text alone and Update
			// calls Apply each frame until an id is set.
			m_language = Setting.m_language;

			m_target.text = GameSystem.Get().L10n.GetText(m_language, m_id);
		}

		// ****************************************************************
		// API :
		// ****************************************************************
		public void Apply(int new_id, bool force = false) {
			// An unchanged id is skipped unless force is true, which re-reads the text anyway.
			if(!force && m_id == new_id) return;
			m_id = new_id;

			Apply();
		}

		/// <summary>
		/// Only empties the text; m_id and m_language stay, so the text comes back on the next
		/// enable, language change or forced Apply.
		/// </summary>
		public void Clear() {
			if(null == m_target) return;
			m_target.text = "";
		}
	}
}
