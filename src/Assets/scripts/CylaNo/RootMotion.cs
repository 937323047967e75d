/*
 * Extracts root-motion movement from animation clips. A hidden dummy object carries an Animation
 * component, and clips are added or loaded onto it. Play picks one state, and each Update advances
 * it and reports how far the dummy moved since the last call. In sampling mode the clip is sampled
 * at an accumulated time; otherwise the component plays it. Stop puts the dummy back at its
 * origin, so the next clip starts from zero.
 */
using UnityEngine;

namespace CylaNo
{
	/// <summary>
	/// 루트 모션.
	/// </summary>
	public class RootMotion
	{
		private GameObject m_dummy = null;
		private Transform m_transform = null;

		private Animation m_anim = null;
		private AnimationState m_anim_state = null;
		private float m_elapsed = 0.0f;

		private bool m_sample_anim = true;
		public bool UseSampleAnimation
		{
			get{ return m_sample_anim; }
			set
			{
				m_sample_anim = value;
				// The component is disabled while sampling, so it does not also drive the dummy.
				m_anim.enabled = ( !m_sample_anim );
			}
		}

		public Animation Animation{ get{ return m_anim; } }

		private Vector3 m_scale = Vector3.one;
		private Vector3 m_delta = Vector3.zero;
		private Vector3 m_prev_pos = Vector3.zero;

		public Vector3 Scale{ set{ m_scale = value; } }
		public Vector3 Delta{ get{ return m_delta; } }


		/// <summary>
		/// 생성자.
		/// </summary>
		public RootMotion()
		{
			m_dummy = new GameObject( "root_motion" );
			m_transform = m_dummy.transform;

			m_anim = m_dummy.AddComponent< Animation >();

			if ( m_sample_anim )
			{
				m_anim.enabled = false;
			}

			m_anim.cullingType = AnimationCullingType.AlwaysAnimate;
		}


		public void SetParent( GameObject parent )
		{
			if ( null != parent )
			{
				m_transform.SetParent( parent.transform );
			}
		}

		public void Add( AnimationClip clip )
		{
			// A clip whose name already has a state is ignored, so the first clip under a name is
			// kept.
			if ( null != m_anim[clip.name] )
			{
				return;
			}

			m_anim.AddClip( clip, clip.name );
		}

		public void Load( string base_path, string share_path,
		                  string name, string new_name,
		                  WrapMode wrap )
		{
			if ( null != m_anim[name] )
			{
				return;
			}

			AnimationLoader.Load( m_anim, base_path, share_path, name, new_name, wrap );
		}

		public void Speed( float speed )
		{
			if ( null != m_anim_state )
			{
				m_anim_state.speed = speed;
			}
		}

		public void PlayWithTime( string name, float time, WrapMode wrap = WrapMode.Once )
		{
			float speed = 1.0f;
			
			AnimationState state = m_anim[ name ];
			if ( null != state )
			{
				// This speed makes the clip last `time` seconds: a 2-second clip with time 0.5
				// plays at speed 4.
				speed = state.length / time;
			}
			
			Play( name, speed, wrap );
		}

		public void Play( string name, float speed, WrapMode wrap = WrapMode.Once )
		{
			if ( m_anim_state )
			{
				Stop();
            }

			m_anim_state = m_anim[ name ];
			if ( null != m_anim_state )
			{
				m_anim_state.speed = speed;
				m_anim_state.wrapMode = wrap;
				
				if ( !m_sample_anim )
				{
					m_anim.Play( name );
				}
			}
		}

		public void Stop()
		{
			m_transform.localPosition = Vector3.zero;
			m_elapsed = 0.0f;
			m_delta = Vector3.zero;
			m_prev_pos = Vector3.zero;

			m_anim_state = null;
			
			if ( !m_sample_anim )
			{
				m_anim.Stop();
            }
        }


		public bool Update( float delta_time )
		{
			if ( null == m_anim_state )
			{
				return false;
			}

			// A non-looping clip is found finished one call after m_elapsed reaches its length, so
			// the last frame's delta is still reported before Stop.
			bool finish = ( WrapMode.Loop != m_anim_state.wrapMode )
				&& ( m_elapsed >= m_anim_state.length );

			if ( finish )
			{
				Stop();
				return false;
			}

			if ( m_sample_anim )
			{
				m_elapsed += ( m_anim_state.speed * delta_time );
				if ( WrapMode.Loop == m_anim_state.wrapMode )
				{
					// Wraps looping time back into the clip: length 1 and elapsed 2.3 becomes 0.3.
					while ( m_elapsed > m_anim_state.length )
					{
						m_elapsed -= m_anim_state.length;
					}
				}

				m_anim_state.clip.SampleAnimation( m_dummy, m_elapsed );
			}
			else
			{
				m_elapsed = m_anim_state.time;
			}

			// The delta is the change in the dummy's local position since the previous call,
			// turned into world orientation by the parent's rotation and then scaled per axis.
			m_delta = m_transform.localPosition - m_prev_pos;
			if ( null != m_transform.parent )
			{
				m_delta = ( m_transform.parent.rotation * m_delta );
			}

			m_delta.x *= m_scale.x;
			m_delta.y *= m_scale.y;
			m_delta.z *= m_scale.z;
			m_prev_pos = m_transform.localPosition;

			return true;
		}
	}
}
