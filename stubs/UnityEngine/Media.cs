// Stand-in for Unity's audio, particles, renderers, materials, cameras, projectors, sprites, textures and
// fonts (Unity cannot run here): they play, draw and simulate nothing and keep what the code sets.
// Where the game's logic reads engine state back, it behaves as Unity does: an AudioSource is playing from
// Play until Stop or the end of a non-looping clip; a non-looping ParticleSystem stops after its
// duration; a camera projects world points to the screen (Screen.width x Screen.height) from its transform,
// orthographic or perspective. AudioSource.TickAll and ParticleSystem.TickAll advance them each frame.
// Only the members the game's code calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic,
	}

	public enum TextAnchor
	{
		MiddleCenter = 4,
	}

	// ---------------------------------------------------------------------------------------------
	// Assets
	// ---------------------------------------------------------------------------------------------
	public class Font : Object
	{
	}

	public class Texture : Object
	{
		internal Texture() { }
	}

	public class Texture2D : Texture
	{
		private static Texture2D ms_white_texture;

		internal Texture2D() { }

		public static Texture2D whiteTexture
		{
			get {
				if (null == ms_white_texture) {
					ms_white_texture = new Texture2D();
					ms_white_texture.name = "UnityWhite";
				}
				return ms_white_texture;
			}
		}
	}

	public class Sprite : Object
	{
		internal Sprite() { }
	}

	// The blank material stands for the game's own shaders: it answers every property the code asks
	// about, keeps the values set, and answers 0 for a float never set.
	public class Material : Object
	{
		private readonly Dictionary<string, float> m_floats;
		private readonly Dictionary<string, Vector4> m_vectors;
		internal Renderer m_owner;

		internal Material()
		{
			m_floats = new Dictionary<string, float>();
			m_vectors = new Dictionary<string, Vector4>();
		}

		internal Material(Material source)
		{
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
			name = source.name + " (Instance)";
		}

		public bool HasProperty(string name) { return true; }

		public void SetFloat(string name, float value) { m_floats[name] = value; }

		public float GetFloat(string name)
		{
			float value;
			return m_floats.TryGetValue(name, out value) ? value : 0.0f;
		}

		public void SetColor(string name, Color value) { m_vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }

		public void SetVector(string name, Vector4 value) { m_vectors[name] = value; }
	}

	// ---------------------------------------------------------------------------------------------
	// Renderers
	// ---------------------------------------------------------------------------------------------
	public class Renderer : Component
	{
		private bool m_enabled = true;
		private Material[] m_materials;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		// As Unity: the renderer's own instances of its materials (one blank material, as a mesh has),
		// made unique to this renderer on first access, so a copy of an object does not share them.
		public Material[] materials
		{
			get {
				if (null == m_materials) {
					Material material = new Material();
					material.name = "Default-Material";
					m_materials = new Material[] { material };
				}
				for (int i = 0; i < m_materials.Length; ++i) {
					if (null != m_materials[i] && m_materials[i].m_owner != this) {
						m_materials[i] = new Material(m_materials[i]);
						m_materials[i].m_owner = this;
					}
				}
				return (Material[])m_materials.Clone();
			}
		}

		// The first material as set, shared with every renderer that uses it.
		public Material sharedMaterial
		{
			get { return (null == m_materials || 0 == m_materials.Length) ? null : m_materials[0]; }
			set { m_materials = new Material[] { value }; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class Projector : Behaviour
	{
	}

	// ---------------------------------------------------------------------------------------------
	// Camera
	// ---------------------------------------------------------------------------------------------
	public class Camera : Behaviour
	{
		private const float NEAR_CLIP_PLANE = 0.3f;    // Unity's default near plane

		private float m_aspect = 0.0f;                   // 0: the screen's

		public bool orthographic { get; set; } = false;

		public float orthographicSize { get; set; } = 5.0f;

		public float fieldOfView { get; set; } = 60.0f;

		public int cullingMask { get; set; } = -1;

		public float aspect
		{
			get { return 0.0f < m_aspect ? m_aspect : (float)Screen.width / (float)Screen.height; }
			set { m_aspect = value; }
		}

		// The half extents of the view at one unit in front of the camera (perspective) or of the
		// whole view (orthographic).
		private Vector2 HalfExtents()
		{
			float half_height = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(half_height * aspect, half_height);
		}

		// x, y in pixels from the lower left of the screen; z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents();
			float depth = orthographic ? 1.0f : local.z;
			float ndc_x = local.x / (half.x * depth);
			float ndc_y = local.y / (half.y * depth);
			return new Vector3((ndc_x + 1.0f) * 0.5f * Screen.width, (ndc_y + 1.0f) * 0.5f * Screen.height, local.z);
		}

		// As Unity: the ray starts on the near plane.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector2 half = HalfExtents();
			float ndc_x = position.x / Screen.width * 2.0f - 1.0f;
			float ndc_y = position.y / Screen.height * 2.0f - 1.0f;
			Quaternion rotation = transform.rotation;
			if (orthographic) {
				Vector3 origin = new Vector3(ndc_x * half.x, ndc_y * half.y, NEAR_CLIP_PLANE);
				return new Ray(transform.position + rotation * origin, rotation * new Vector3(0.0f, 0.0f, 1.0f));
			} else {
				Vector3 direction = new Vector3(ndc_x * half.x, ndc_y * half.y, 1.0f);
				return new Ray(transform.position + rotation * (direction * NEAR_CLIP_PLANE), rotation * direction);
			}
		}
	}

	// ---------------------------------------------------------------------------------------------
	// Audio
	// ---------------------------------------------------------------------------------------------
	public class AudioClip : Object
	{
		internal AudioClip() { }

		// A blank placeholder lasts one second.
		public float length { get; internal set; } = 1.0f;
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		private bool m_playing = false;
		private float m_time = 0.0f;
		private float m_volume = 1.0f;

		public AudioClip clip { get; set; }

		public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }

		public bool loop { get; set; } = false;

		public bool playOnAwake { get; set; } = true;

		public bool isPlaying { get { return m_playing; } }

		public void Play()
		{
			if (!isActiveAndEnabled) {
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			if (null == clip) {
				return;
			}
			if (m_playing) {
				m_time = 0.0f;
			}
			m_playing = true;
		}

		public void Stop()
		{
			m_playing = false;
			m_time = 0.0f;
		}

		// As Unity: a source stops when it is disabled or its object deactivated.
		internal override void OnObjectActivated()
		{
			m_awoken = true;
		}

		internal override void OnObjectDeactivated()
		{
			Stop();
		}

		internal override void DisableNow()
		{
			Stop();
		}

		private void Tick(float dt)
		{
			if (!m_playing) {
				return;
			}
			if (!isActiveAndEnabled) {
				Stop();
				return;
			}

			float length = null != clip ? clip.length : 0.0f;
			m_time += dt;
			if (m_time >= length) {
				if (loop && 0.0f < length) {
					m_time %= length;
				} else {
					m_playing = false;
					m_time = 0.0f;
				}
			}
		}

		internal static void TickAll(float dt)
		{
			foreach (AudioSource source in EngineRegistry.All<AudioSource>()) {
				source.Tick(dt);
			}
		}
	}

	// ---------------------------------------------------------------------------------------------
	// Particles
	// ---------------------------------------------------------------------------------------------
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant) { this.constant = constant; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		// As Unity: a view of the system's main settings; setting through a copy sets the system.
		public struct MainModule
		{
			private readonly ParticleSystem m_system;

			internal MainModule(ParticleSystem system) { m_system = system; }

			public bool startRotation3D { get { return m_system.m_start_rotation_3d; } set { m_system.m_start_rotation_3d = value; } }
			public MinMaxCurve startRotationY { get { return m_system.m_start_rotation_y; } set { m_system.m_start_rotation_y = value; } }
		}

		// Unity's serialized names and defaults, so a prefab line may set them.
		[SerializeField] private float lengthInSec = 5.0f;
		[SerializeField] private bool looping = true;
		[SerializeField] private float simulationSpeed = 1.0f;

		private bool m_start_rotation_3d = false;
		private MinMaxCurve m_start_rotation_y;

		private bool m_playing = false;
		private bool m_paused = false;
		private float m_time = 0.0f;

		public MainModule main { get { return new MainModule(this); } }

		public bool isPlaying { get { return m_playing && !m_paused; } }

		public void Play()
		{
			if (!m_playing && !m_paused) {
				m_time = 0.0f;
			}
			m_playing = true;
			m_paused = false;
		}

		// No particles are kept: stopping ends the system at once.
		public void Stop()
		{
			m_playing = false;
			m_paused = false;
		}

		public void Pause()
		{
			if (m_playing) {
				m_paused = true;
			}
		}

		// As Unity: restarts, fast-forwards by t seconds and leaves the system paused.
		public void Simulate(float t)
		{
			m_time = 0.0f;
			m_playing = true;
			m_paused = true;
			Advance(t);
		}

		public bool IsAlive()
		{
			return m_playing || m_paused;
		}

		// As Unity: a system stops when its object is deactivated.
		internal override void OnObjectDeactivated()
		{
			Stop();
		}

		private void Advance(float dt)
		{
			m_time += dt;
			if (!looping && m_time >= lengthInSec) {
				Stop();
			}
		}

		internal static void TickAll(float dt)
		{
			foreach (ParticleSystem system in EngineRegistry.All<ParticleSystem>()) {
				if (system.m_playing && !system.m_paused && system.gameObject.activeInHierarchy) {
					system.Advance(dt * system.simulationSpeed);
				}
			}
		}
	}
}
