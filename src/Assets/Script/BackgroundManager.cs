/*
 * Shows one background of m_backgrounds at a time and scales this object so the background fills
 * the game camera's view; the constructor stores the instance that Get() returns. Awake caches the
 * transform and its starting scale before showing background 0, so ResizeSprite always scales from
 * that first scale.
 */
using UnityEngine;


namespace CylaNo {
	public class BackgroundManager : MonoBehaviour {
		public	GameObject[]	m_backgrounds;		// 월드 타임라인 순서의 배경들.
		public	GameObject		m_light;			// 게임 플레이 중에만 켜는 조명.

		private	Transform	m_transform;
		private	Vector3		m_default_scale;
		private	int			m_background_index =	0;

		private	static BackgroundManager ms_instance;
		public static BackgroundManager Get() {return ms_instance;}
		public BackgroundManager() {
			ms_instance = this;
		}

		private void Awake() {
			m_transform = transform;
			m_default_scale = m_transform.localScale;

			ChangeBackground (m_background_index);
		}

		public void					SetActiveLight(bool active) {
			m_light.SetActive (active);
		}

		// 0 보다 작으면 타임라인의 다음 배경.
		public void					ChangeBackground(int index) {
			if (0 > index) {
				// Wraps around: with 3 backgrounds and background 2 shown, -1 gives (2 + 1) % 3 =
				// 0.
				index = (m_background_index + 1) % m_backgrounds.Length;
			}
			m_background_index = index;

			for (int i = 0; i < m_backgrounds.Length; i ++) {
				m_backgrounds[i].SetActive (i == m_background_index);
			}
		}

		// 카메라가 보는 크기에 맞춰 배경을 키운다 (기본 크기의 카메라 기준).
		public void					ResizeSprite() {
			GameCamera camera = GameCamera.Get ();

			float height_rate = camera.TargetOrthographicSize / camera.DefaultOrthographicSize;
			float width_rate = height_rate * camera.Camera.aspect / UIAdjustTM_ScreenAspect.m_target_aspect;

			// The larger rate is used so the background covers both the view's height and its
			// width.
			m_transform.localScale = m_default_scale * Mathf.Max (height_rate, width_rate);
		}
	}
}
