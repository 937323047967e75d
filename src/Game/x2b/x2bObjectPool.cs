/*
 * Reads the object pool table from a binary TextAsset into six lists plus a trailing stage file
 * count. Each list is an int count followed by its records. Most records are a path and a size.
 * Sound records add a float volume, so they are read by their own loop instead of the shared
 * helper. The read order fixes the file layout: pool, effect, sound, music, actor, block, then the
 * stage file count.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CylaNo
{
	// x2b : Script/ObjectPool/*.bytes
	public class x2bObjectPool_data
	{
		public string m_path = string.Empty;
		public int m_size = 0;

		public void Load(BinaryReader reader)
		{
			m_path = reader.ReadString();
			m_size = reader.ReadInt32();
		}
	}

	public class x2bObjectPool_sound
	{
		public string m_path = string.Empty;
		public int m_size = 0;
		public float m_volume = 1.0f;

		public void Load(BinaryReader reader)
		{
			m_path = reader.ReadString();
			m_size = reader.ReadInt32();
			m_volume = reader.ReadSingle();
		}
	}

	public class x2bObjectPool
	{
		public List<x2bObjectPool_data> m_pool = new List<x2bObjectPool_data>();
		public List<x2bObjectPool_data> m_effect = new List<x2bObjectPool_data>();
		public List<x2bObjectPool_sound> m_sound = new List<x2bObjectPool_sound>();
		public List<x2bObjectPool_data> m_music = new List<x2bObjectPool_data>();
		public List<x2bObjectPool_data> m_actor = new List<x2bObjectPool_data>();
		public List<x2bObjectPool_data> m_block = new List<x2bObjectPool_data>();
		public int m_stage_file_num = 0;

		public void Load(string path)
		{
			// A missing asset leaves res null, and the next line throws.
			TextAsset res = Resources.Load<TextAsset>(path);
			MemoryStream stream = new MemoryStream(res.bytes);
			BinaryReader reader = new BinaryReader(stream);

			Load(reader, m_pool);
			Load(reader, m_effect);

			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				x2bObjectPool_sound data = new x2bObjectPool_sound();
				data.Load(reader);
				m_sound.Add(data);
			}

			Load(reader, m_music);
			Load(reader, m_actor);
			Load(reader, m_block);

			// Read last, and stored as a single int rather than a list.
			m_stage_file_num = reader.ReadInt32();

			reader.Close();
			stream.Close();
		}

		/// <summary>
		/// Appends to the list it is given, so a repeated load keeps the earlier entries.
		/// </summary>
		private static void Load(BinaryReader reader, List<x2bObjectPool_data> list)
		{
			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				x2bObjectPool_data data = new x2bObjectPool_data();
				data.Load(reader);
				list.Add(data);
			}
		}
	}
}
