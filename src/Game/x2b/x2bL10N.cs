/*
 * Reads the localization table from a binary TextAsset. It holds one font record of seven strings,
 * one per language, then an int count and that many text records. Each text record is an int id
 * followed by the same seven strings. The strings fill the language fields inherited from
 * L10NTextProp.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CylaNo
{
	// x2b : Script/L10N/L10N.bytes
	public class x2bL10N_font : L10NTextProp
	{
		public void Load(BinaryReader reader)
		{
			m_eng = reader.ReadString();
			m_fra = reader.ReadString();
			m_ger = reader.ReadString();
			m_kor = reader.ReadString();
			m_jpn = reader.ReadString();
			m_chs = reader.ReadString();
			m_cht = reader.ReadString();
		}
	}

	public class x2bL10N_data : x2bL10N_font
	{
		public int m_id = 0;

		/// <summary>
		/// Declared with new rather than override, so a call through an x2bL10N_font reference runs
		/// only the font version and skips the id.
		/// </summary>
		public new void Load(BinaryReader reader)
		{
			m_id = reader.ReadInt32();
			// The id comes before the strings in each record, so it must be read first.
			base.Load(reader);
		}
	}

	public class x2bL10N
	{
		public x2bL10N_font m_font = new x2bL10N_font();
		public List<x2bL10N_data> m_text = new List<x2bL10N_data>();

		public void Load(string path)
		{
			TextAsset res = Resources.Load<TextAsset>(path);
			MemoryStream stream = new MemoryStream(res.bytes);
			BinaryReader reader = new BinaryReader(stream);

			m_font.Load(reader);

			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				x2bL10N_data data = new x2bL10N_data();
				data.Load(reader);
				m_text.Add(data);
			}

			reader.Close();
			stream.Close();
		}
	}
}
