using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {
	public class VfxPlayer : MonoBehaviour {
		public	bool				m_fade_able = true;
		public	bool				m_auto_flip = true;
		public	float				m_life_time = 1f;

		[System.NonSerialized]
		public	bool				m_managed = false;
		[System.NonSerialized]
		public	int					m_id = -1;

		private	Transform			m_transform = null;
		private	ParticleSystem[]	m_particles = null;
		private	bool				m_done = false;
		private	bool				m_fade_out = false;
		private	float				m_elapsed_time = 0f;

		/// <summary>
		/// Registry of every instance that has run Awake, used by the warm-up pass.
		/// </summary>
		private		static	List<VfxPlayer>			ms_vfxs = new List<VfxPlayer>();


		public		Transform			Transform {get {return m_transform;}}

		private	void		Awake () {
			ms_vfxs.Add (this);

			m_transform = transform;
			m_particles = GetComponentsInChildren<ParticleSystem> (true);
		}

		private	void		OnDestroy() {
			ms_vfxs.Remove (this);
		}

		/// <summary>
		/// Unmanaged effects play and stop themselves on enable and disable; the owner controls
		/// managed ones.
		/// </summary>
		private void OnEnable ()	{
			if (false == m_managed) {
				Play ();
			}
		}

		private void OnDisable ()	{
			if (false == m_managed) {
				Stop (false);
			}
		}

		private void Update ()	{
			m_elapsed_time += Time.deltaTime;
			// A life time of 0 or less means looping (see IsLoop). Elapsed time is scaled, unlike
			// the camera's.
			if (false == m_done && 0.0f < m_life_time && m_life_time < m_elapsed_time) {
				Stop (false);
			}

			AutoFlip ();

			if (false == m_managed) {
				if (false == IsPlaying ()) {
					// An unmanaged effect hides itself once nothing is left playing.
					gameObject.SetActive (false);
				}
			}
		}

		public		static	void	WarmingUpBegin() {
			int nCount = ms_vfxs.Count;
			for (int i = 0; i < nCount; i ++) {
				VfxPlayer vfx = ms_vfxs [i];

				if (vfx.m_managed) {
					vfx.gameObject.SetActive (true);
				}

				for (int j = 0; j < vfx.m_particles.Length; j ++) {
					vfx.m_particles [j].Pause ();
				}
			}
		}

		/// <summary>
		/// Each system runs for 0.5 seconds and is stopped, then managed effects are hidden again.
		/// </summary>
		public		static	void	WarmingUpEnd() {
			int nCount = ms_vfxs.Count;
			for (int i = 0; i < nCount; i ++) {
				VfxPlayer vfx = ms_vfxs [i];

				for (int j = 0; j < vfx.m_particles.Length; j ++) {
					vfx.m_particles [j].Play ();
					vfx.m_particles [j].Simulate (0.5f);
					vfx.m_particles [j].Stop ();
				}

				if (vfx.m_managed) {
					vfx.gameObject.SetActive (false);
				}
			}
		}

		public	bool				IsLoop() {
			return 0.0f >= m_life_time;
		}

		public	bool				IsPlaying() {
			if (false == m_done) { 	// 재생	중
				return true;
			}	else {					// 재생이 끝났다
				// After a fading stop, the effect counts as playing while any particle is still
				// alive.
				if (m_fade_out) {		// 추가 재생 중이던 입자가 남았나
					for (int i = 0; i < m_particles.Length; i ++) {
						if (m_particles [i].IsAlive ()) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public	void				Play() {
			m_done = false;
			m_fade_out = false;
			m_elapsed_time = 0f;

			AutoFlip ();

			for (int i = 0; i < m_particles.Length; i ++) {
				m_particles [i].Play ();
			}
		}

		public	void				Stop(bool fade_out = false) {
			m_done = true;
			// Fading happens only if the effect allows it.
			m_fade_out = m_fade_able && fade_out;

			if (m_fade_out) {
				for (int i = 0; i < m_particles.Length; i ++) {
					m_particles [i].Stop ();
				}
			}
		}

		private	void				AutoFlip() {
			if (false == m_auto_flip) {return;}

			float degree_to_radian = Mathf.Deg2Rad * m_transform.eulerAngles.y;
			for (int i = 0; i < m_particles.Length; i ++) {
				// MainModule is a struct, but its setters write through to the particle system.
				// The particles take the object's yaw in radians.
				ParticleSystem.MainModule main = m_particles [i].main;
				main.startRotation3D = true;
				main.startRotationY = degree_to_radian;
			}
		}
	}
}
