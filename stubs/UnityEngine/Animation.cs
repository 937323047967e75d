// Stand-in for UnityEngine's legacy animation (Unity cannot run here): Animation, AnimationState,
// AnimationClip, WrapMode. Nothing is sampled (clips are blank placeholders lasting one second); the states
// keep Unity's bookkeeping: one state per added clip, Play/CrossFade/Stop per layer, and the player loop
// advances each playing state's time by Time.deltaTime * speed once per frame (Animation.TickAll).
// As in Unity, time keeps growing for Loop and ClampForever (normalizedTime passes 1; the pose would wrap
// or hold), and a Once state stops and rewinds when it reaches its end.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		ClampForever = 8
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0
	}

	public sealed class AnimationClip : Object
	{
		// a blank placeholder clip lasts one second
		private float m_length = 1f;

		public float length { get { return m_length; } }
		public WrapMode wrapMode { get; set; } = WrapMode.Default;

		// A blank clip has no curves: nothing on the object changes.
		public void SampleAnimation(GameObject go, float time)
		{
		}

		internal AnimationClip CopyNamed(string new_name)
		{
			AnimationClip copy = new AnimationClip();
			copy.name = new_name;
			copy.m_length = m_length;
			copy.wrapMode = wrapMode;
			return copy;
		}
	}

	public sealed class AnimationState
	{
		private Animation m_animation;
		private AnimationClip m_clip;
		private string m_name;
		private bool m_enabled = false;
		private float m_target_weight = 1f;
		private float m_fade_speed = 0f;

		internal AnimationState(Animation animation, AnimationClip clip, string name, WrapMode wrap)
		{
			m_animation = animation;
			m_clip = clip;
			m_name = name;
			wrapMode = wrap;
		}

		public string name { get { return m_name; } }
		public AnimationClip clip { get { return m_clip; } }
		public float length { get { return null == m_clip ? 0f : m_clip.length; } }
		public float time { get; set; } = 0f;
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 0f;
		public int layer { get; set; } = 0;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;

		public float normalizedTime
		{
			get { return 0f < length ? time / length : 0f; }
			set { time = value * length; }
		}

		// An enabled state plays: its time advances.
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				m_enabled = value;
				if (value && 0f == weight && 0f == m_fade_speed)
				{
					weight = 1f;
				}
			}
		}

		// Unity's TrackedReference: true while the state exists.
		public static implicit operator bool(AnimationState state)
		{
			return !ReferenceEquals(null, state);
		}

		internal void StopNow()
		{
			m_enabled = false;
			time = 0f;
			weight = 0f;
			m_fade_speed = 0f;
		}

		internal void StartFull()
		{
			m_enabled = true;
			weight = 1f;
			m_fade_speed = 0f;
		}

		internal void FadeTo(float target, float fade_length)
		{
			if (!m_enabled)
			{
				m_enabled = true;
				weight = 0f;
			}
			m_target_weight = target;
			m_fade_speed = Math.Abs(target - weight) / fade_length;
			if (0f == m_fade_speed)
			{
				if (0f == target)
				{
					StopNow();
				}
			}
		}

		internal void Tick(float dt)
		{
			if (!m_enabled)
			{
				return;
			}
			time += dt * speed;

			if (0f < m_fade_speed)
			{
				float step = m_fade_speed * dt;
				if (Math.Abs(m_target_weight - weight) <= step)
				{
					weight = m_target_weight;
					m_fade_speed = 0f;
					if (0f == m_target_weight)
					{
						StopNow();
						return;
					}
				}
				else
				{
					weight += (m_target_weight > weight) ? step : -step;
				}
			}

			WrapMode mode = wrapMode;
			if (WrapMode.Default == mode)
			{
				mode = (WrapMode.Default == m_animation.wrapMode) ? WrapMode.Once : m_animation.wrapMode;
			}
			if (WrapMode.Once == mode)
			{
				if ((0f <= speed && time >= length) || (0f > speed && time <= 0f))
				{
					StopNow();
				}
			}
		}
	}

	public sealed class Animation : Behaviour
	{
		// The clips as Unity serializes them (a prefab may list them: m_Animations=[res:Path/a;res:Path/b]).
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
		private WrapMode m_WrapMode = WrapMode.Default;

		// The states belong to the object that built them; a copied component builds its own from its clips.
		private List<AnimationState> m_states = null;
		private Animation m_states_owner = null;

		public bool playAutomatically { get; set; } = true;
		public AnimationCullingType cullingType { get; set; } = AnimationCullingType.AlwaysAnimate;

		// Setting the component's wrap mode sets every state's, as Unity does.
		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState state in States)
				{
					state.wrapMode = value;
				}
			}
		}

		private List<AnimationState> States
		{
			get
			{
				if (!ReferenceEquals(m_states_owner, this) || null == m_states)
				{
					m_states_owner = this;
					m_states = new List<AnimationState>();
					if (null != m_Animations)
					{
						foreach (AnimationClip clip in m_Animations)
						{
							if (null != clip)
							{
								m_states.Add(NewState(clip, clip.name));
							}
						}
					}
				}
				return m_states;
			}
		}

		private AnimationState NewState(AnimationClip clip, string name)
		{
			WrapMode wrap = (WrapMode.Default != clip.wrapMode) ? clip.wrapMode : m_WrapMode;
			return new AnimationState(this, clip, name, wrap);
		}

		public AnimationState this[string name]
		{
			get
			{
				List<AnimationState> states = States;
				for (int i = 0; i < states.Count; i++)
				{
					if (states[i].name == name)
					{
						return states[i];
					}
				}
				return null;
			}
		}

		// Adds the clip under newName (a renamed copy when the names differ, as Unity makes); a state of that
		// name is replaced.
		public void AddClip(AnimationClip clip, string newName)
		{
			if (null == clip)
			{
				Debug.LogError("Animation.AddClip: the clip is null");
				return;
			}
			List<AnimationState> states = States;
			AnimationClip added = (clip.name == newName) ? clip : clip.CopyNamed(newName);

			List<AnimationClip> clips = new List<AnimationClip>();
			if (null != m_Animations)
			{
				foreach (AnimationClip c in m_Animations)
				{
					if (null != c && c.name != newName)
					{
						clips.Add(c);
					}
				}
			}
			clips.Add(added);
			m_Animations = clips.ToArray();

			for (int i = 0; i < states.Count; i++)
			{
				if (states[i].name == newName)
				{
					states.RemoveAt(i);
					break;
				}
			}
			states.Add(NewState(added, newName));
		}

		// Plays the state at full weight and stops the others of its layer; a playing state is not rewound.
		public bool Play(string animation)
		{
			AnimationState state = Find(animation);
			if (null == state)
			{
				return false;
			}
			foreach (AnimationState other in States)
			{
				if (other != state && other.layer == state.layer && other.enabled)
				{
					other.StopNow();
				}
			}
			state.StartFull();
			return true;
		}

		// Fades the state in and the others of its layer out over fadeLength seconds.
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState state = Find(animation);
			if (null == state)
			{
				return;
			}
			if (0f >= fadeLength)
			{
				Play(animation);
				return;
			}
			foreach (AnimationState other in States)
			{
				if (other != state && other.layer == state.layer && other.enabled)
				{
					other.FadeTo(0f, fadeLength);
				}
			}
			state.FadeTo(1f, fadeLength);
		}

		// Stops and rewinds every state.
		public void Stop()
		{
			foreach (AnimationState state in States)
			{
				state.StopNow();
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (null != state)
			{
				state.StopNow();
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return null != state && state.enabled;
		}

		private AnimationState Find(string name)
		{
			AnimationState state = this[name];
			if (null == state)
			{
				Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + name + "' to this animation.");
			}
			return state;
		}

		// Stand-in player loop: once per frame after Update, every enabled Animation on an active object.
		internal static void TickAll(float dt)
		{
			List<Animation> animations = new List<Animation>(EngineRegistry.All<Animation>());
			foreach (Animation animation in animations)
			{
				if (null == animation || !animation.enabled || !animation.gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (AnimationState state in animation.States)
				{
					state.Tick(dt);
				}
			}
		}
	}
}
