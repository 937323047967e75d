/*
 * Loads a localization script once in Initialize: it resolves one font per language and builds a
 * text table keyed by id. It then serves text and fonts for seven languages, and any other
 * language falls back to English. GetText and GetFont read only what Initialize filled, so they
 * must be called after it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CylaNo
{
	/// <summary>
	/// Holds one text entry's string in each supported language.
	/// </summary>
	public class L10NTextProp
	{
		public string m_eng = string.Empty;
		public string m_fra = string.Empty;
		public string m_ger = string.Empty;
		public string m_kor = string.Empty;
		public string m_jpn = string.Empty;
		public string m_chs = string.Empty;
		public string m_cht = string.Empty;
	}

	/// <summary>
	/// Holds the font resolved for each supported language.
	/// </summary>
	public class L10NFontProp
	{
		public Font m_eng;
		public Font m_fra;
		public Font m_ger;
		public Font m_kor;
		public Font m_jpn;
		public Font m_chs;
		public Font m_cht;
	}

	public class L10NSystem
	{
		private L10NFontProp m_l10n_font = new L10NFontProp();
		/// <summary>
		/// Keyed by text id. When an id appears twice in the script, the first entry is kept.
		/// </summary>
		private Dictionary<int, L10NTextProp> m_l10n_texts = new Dictionary<int, L10NTextProp>();

		public void Initialize()
		{
			x2bL10N x2b = new x2bL10N();
			x2b.Load("Script/L10N/L10N");

			// Each path is the font base path plus the name from the script. Resources.Load
			// returns null when no such font exists.
			m_l10n_font.m_eng = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_eng);
			m_l10n_font.m_fra = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_fra);
			m_l10n_font.m_ger = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_ger);
			m_l10n_font.m_kor = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_kor);
			m_l10n_font.m_jpn = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_jpn);
			m_l10n_font.m_chs = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_chs);
			m_l10n_font.m_cht = Resources.Load<Font>(Setting.m_base_path_font + x2b.m_font.m_cht);

			for (int i = 0; i < x2b.m_text.Count; ++i) {
				x2bL10N_data data = x2b.m_text[i];

				// A duplicate id is logged and skipped, so later rows never replace earlier ones.
				if (m_l10n_texts.ContainsKey(data.m_id)) {
					Debug.LogError("L10NSystem.Initialize ( true == m_l10n_texts.ContainsKey( id ) ) : " + data.m_id);
					continue;
				}

				L10NTextProp text = new L10NTextProp();

				text.m_eng = data.m_eng;
				text.m_fra = data.m_fra;
				text.m_ger = data.m_ger;
				text.m_kor = data.m_kor;
				text.m_jpn = data.m_jpn;
				text.m_chs = data.m_chs;
				text.m_cht = data.m_cht;

				m_l10n_texts.Add(data.m_id, text);
			}
		}

		/// <summary>
		/// Languages other than the seven listed get the English font.
		/// </summary>
		public Font GetFont(SystemLanguage language)
		{
			switch (language) {
				case SystemLanguage.English:
					return m_l10n_font.m_eng;
				case SystemLanguage.French:
					return m_l10n_font.m_fra;
				case SystemLanguage.German:
					return m_l10n_font.m_ger;
				case SystemLanguage.Korean:
					return m_l10n_font.m_kor;
				case SystemLanguage.Japanese:
					return m_l10n_font.m_jpn;
				case SystemLanguage.ChineseSimplified:
					return m_l10n_font.m_chs;
				case SystemLanguage.ChineseTraditional:
					return m_l10n_font.m_cht;
				default:
					return m_l10n_font.m_eng;
			}
		}

		public string GetText(SystemLanguage language, int id)
		{
			// Id 0 means "no text": it returns empty without a lookup or an error.
			if (0 == id) {
				return string.Empty;
			}

			// An unknown id logs an error and returns a placeholder that stays visible on screen.
			if (!m_l10n_texts.ContainsKey(id)) {
				Debug.LogError("L10NSystem.GetText ( false == m_l10n_texts.ContainsKey( id ) ) : " + id);
				return "●●●●●";
			}

			switch (language) {
				case SystemLanguage.English:
					return m_l10n_texts[id].m_eng;
				case SystemLanguage.French:
					return m_l10n_texts[id].m_fra;
				case SystemLanguage.German:
					return m_l10n_texts[id].m_ger;
				case SystemLanguage.Korean:
					return m_l10n_texts[id].m_kor;
				case SystemLanguage.Japanese:
					return m_l10n_texts[id].m_jpn;
				case SystemLanguage.ChineseSimplified:
					return m_l10n_texts[id].m_chs;
				case SystemLanguage.ChineseTraditional:
					return m_l10n_texts[id].m_cht;
				default:
					return m_l10n_texts[id].m_eng;
			}
		}

		/// <summary>
		/// Maps the device language to a supported one. Generic Chinese becomes Simplified Chinese,
		/// and anything else becomes English.
		/// </summary>
		public static SystemLanguage DefaultLanguage()
		{
			if (SystemLanguage.English == Application.systemLanguage) {
				return SystemLanguage.English;
			}
			else if (SystemLanguage.French == Application.systemLanguage) {
				return SystemLanguage.French;
			}
			else if (SystemLanguage.German == Application.systemLanguage) {
				return SystemLanguage.German;
			}
			else if (SystemLanguage.Korean == Application.systemLanguage) {
				return SystemLanguage.Korean;
			}
			else if (SystemLanguage.Japanese == Application.systemLanguage) {
				return SystemLanguage.Japanese;
			}
			else if (SystemLanguage.ChineseSimplified == Application.systemLanguage) {
				return SystemLanguage.ChineseSimplified;
			}
			else if (SystemLanguage.ChineseTraditional == Application.systemLanguage) {
				return SystemLanguage.ChineseTraditional;
			}
			else if (SystemLanguage.Chinese == Application.systemLanguage) {
				return SystemLanguage.ChineseSimplified;
			}

			return SystemLanguage.English;
		}
	} // class L10NSystem
} // namespace CylaNo
