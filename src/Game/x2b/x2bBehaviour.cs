/*
 * Reads behaviour scripts from a binary TextAsset into lists of timed operations. The file holds a
 * count of behaviours. Each behaviour has a name and a count of ops. Each op begins with its type
 * name, which New turns into the matching subclass before that subclass's Load reads its fields.
 * Every override calls the base Load first, so each op record is laid out as type name, fire time,
 * play mode, then the type's own fields. The reader must consume exactly the bytes that were
 * written, or every later record is misread.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CylaNo
{
	// x2b : Script/Behaviour/*.bytes
	public class x2bBehaviour_op
	{
		public int m_hash = 0;
		public float m_fire_time = 0.0f;
		public Type.EPlayMode m_mode = Type.EPlayMode.Once;

		/// <summary>
		/// Reads the fields every op shares: a 4-byte float fire time, then a 4-byte int cast to
		/// the play mode.
		/// </summary>
		public virtual void Load(BinaryReader reader)
		{
			m_fire_time = reader.ReadSingle();
			m_mode = (Type.EPlayMode)reader.ReadInt32();
		}

		/// <summary>
		/// Reads three 4-byte floats in x, y, z order, 12 bytes per vector.
		/// </summary>
		protected static Vector3 ReadVector3(BinaryReader reader)
		{
			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			float z = reader.ReadSingle();
			return new Vector3(x, y, z);
		}

		// 종류 이름으로 생성. ( 해시는 실행마다 다르니 이름을 저장하고 읽을 때 해시한다 )
		public static x2bBehaviour_op New(string name)
		{
			x2bBehaviour_op op = null;
			switch (name) {
				case "actor_summon": op = new x2bBehaviour_actor_summon(); break;
				case "camera_shake": op = new x2bBehaviour_camera_shake(); break;
				case "mesh_hide": op = new x2bBehaviour_mesh_hide(); break;
				case "mesh_vfx": op = new x2bBehaviour_mesh_vfx(); break;
				case "sfx": op = new x2bBehaviour_sfx(); break;
				case "time_scale": op = new x2bBehaviour_time_scale(); break;
				case "vfx": op = new x2bBehaviour_vfx(); break;
				case "vibration": op = new x2bBehaviour_vibration(); break;
				// An unrecognized name produces a plain op that reads only the shared fields.
				default: op = new x2bBehaviour_op(); break;
			}
			// Every op, known type or not, gets the hash of its type name.
			op.m_hash = name.GetHashCode();
			return op;
		}
	}

	public class x2bBehaviour_actor_summon : x2bBehaviour_op
	{
		public Type.EActor m_summon_type = Type.EActor.Unknown;
		public Vector3 m_offset = Vector3.zero;
		public string m_bone = string.Empty;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_summon_type = (Type.EActor)reader.ReadInt32();
			m_offset = ReadVector3(reader);
			m_bone = reader.ReadString();
		}
	}

	public class x2bBehaviour_camera_shake : x2bBehaviour_op
	{
		public string m_name = string.Empty;
		public float m_time = 1.0f;
		public Vector3 m_scale = Vector3.zero;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_name = reader.ReadString();
			m_time = reader.ReadSingle();
			m_scale = ReadVector3(reader);
		}
	}

	public class x2bBehaviour_mesh_hide : x2bBehaviour_op
	{
		public float m_duration = 0.0f;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_duration = reader.ReadSingle();
		}
	}

	public class x2bBehaviour_mesh_vfx : x2bBehaviour_op
	{
		public int m_vfx_id = -1;
		public bool m_active = false;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_vfx_id = reader.ReadInt32();
			m_active = reader.ReadBoolean();
		}
	}

	public class x2bBehaviour_sfx : x2bBehaviour_op
	{
		public string m_path = string.Empty;
		public string m_bone = string.Empty;
		public bool m_attach = false;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_path = reader.ReadString();
			m_bone = reader.ReadString();
			m_attach = reader.ReadBoolean();
		}
	}

	public class x2bBehaviour_time_scale : x2bBehaviour_op
	{
		public float m_scale = 1.0f;
		public float m_duration = 0.0f;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_scale = reader.ReadSingle();
			m_duration = reader.ReadSingle();
		}
	}

	public class x2bBehaviour_vfx : x2bBehaviour_op
	{
		public string m_path = string.Empty;
		public Vector3 m_offset = Vector3.zero;
		public string m_bone = string.Empty;
		public bool m_attach = false;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_path = reader.ReadString();
			m_offset = ReadVector3(reader);
			m_bone = reader.ReadString();
			m_attach = reader.ReadBoolean();
		}
	}

	public class x2bBehaviour_vibration : x2bBehaviour_op
	{
		public float m_duration = 0.0f;

		public override void Load(BinaryReader reader)
		{
			base.Load(reader);
			m_duration = reader.ReadSingle();
		}
	}

	public class x2bBehaviour_data
	{
		public string m_name = string.Empty;
		public List<x2bBehaviour_op> m_op = new List<x2bBehaviour_op>();

		public void Load(BinaryReader reader)
		{
			m_name = reader.ReadString();

			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				// The type name is read here, before op.Load, so it belongs to no Load method's
				// layout.
				x2bBehaviour_op op = x2bBehaviour_op.New(reader.ReadString());
				op.Load(reader);
				m_op.Add(op);
			}
		}
	}

	public class x2bBehaviour
	{
		public List<x2bBehaviour_data> m_behaviour = new List<x2bBehaviour_data>();

		public void Load(string path)
		{
			// Resources.Load returns null for a missing asset, so the asset must exist, or the
			// next line throws before anything is read.
			TextAsset res = Resources.Load<TextAsset>(path);
			MemoryStream stream = new MemoryStream(res.bytes);
			BinaryReader reader = new BinaryReader(stream);

			int num = reader.ReadInt32();
			for (int i = 0; i < num; ++i) {
				x2bBehaviour_data data = new x2bBehaviour_data();
				data.Load(reader);
				// Entries are appended, so loading twice into the same object keeps the first set
				// as well.
				m_behaviour.Add(data);
			}

			reader.Close();
			stream.Close();
		}
	}
}
