/*
 * Drives the main orthographic game camera as a singleton reached through Get. Awake caches the
 * camera, its culling mask, its starting angles and size, any child cameras, and a shake player
 * built from the assigned clips. Initialize stores an actor and, through RefreshTargetTM, derives
 * a resting size and position from the active stage's row and column counts and the top and bottom
 * UI area markers. RefreshTM is the one place that writes size, angles and position; it clamps
 * position to the stage bounds and moves the sound listener to match. OnGamePlayEnter and
 * OnTriggerGoal both read m_target, so Initialize must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace CylaNo {
	public class GameCamera : MonoBehaviour {
		[Range(-1f, 1f)] public		float		m_camera_size_margin =			0.2f;
		[Range(10f, 50f)] public	float		m_camera_size =					13f;
		public				float				m_offset_height =				1.5f;

		public	Transform	m_area_top;
		public	Transform	m_area_bottom;

		private				int					m_visible_row_cnt =				50;
		private				int					m_visible_column_cnt =			50;
		private				int					m_row_hold_size =				2;
		private				int					m_column_hold_size =			2;

		private	Transform	m_transform;
		private	Camera		m_camera;
		private	int			m_culling_mask;
		private Camera[]	m_sub_cameras;

		private	Vector3		m_default_euler_angles =		Vector3.zero;
		private	float		m_default_orthographic_size;
		private	float		m_target_orthographic_size;
		/// <summary>
		/// Resting camera position computed by RefreshTargetTM; the entry animation ends here and
		/// the goal animation keeps its x.
		/// </summary>
		private	Vector3		m_target_camera_pos =			Vector3.zero;

		public Camera		Camera			{get{return m_camera;}}
		public Vector3		DefaultEulerAngles		{get{return m_default_euler_angles;}}
		public float		DefaultOrthographicSize	{get{return m_default_orthographic_size;}}
		public float		TargetOrthographicSize	{get{return m_target_orthographic_size;}}
		public Vector3		TargetCameraPos	{get{return m_target_camera_pos;}}

		public	AnimationClip[]	m_shake_clip;
		private	RootMotion	m_shake;

		private	bool		m_anim_playing = false;
		private	TimeProgress	m_anim_tp = new TimeProgress();

		private		Actor	m_target = null;

		/// <summary>
		/// Each constructed instance overwrites this slot, so Get returns the latest one, or null
		/// before any exists.
		/// </summary>
		private	static GameCamera ms_instance;
		public static GameCamera Get() {return ms_instance;}
		public GameCamera() {
			ms_instance = this;
		}

		private void Awake() {
			m_transform = transform;
			m_camera = GetComponent<Camera>();
			// Cached so Render can restore the original mask after blanking it with zero.
			m_culling_mask = m_camera.cullingMask;

			m_default_euler_angles =		m_transform.eulerAngles;
			m_default_orthographic_size = 	m_camera.orthographicSize;
			m_target_orthographic_size = 	m_camera.orthographicSize;

			// The search starts at this GameObject, so the array also holds this camera itself;
			// passing true includes inactive children.
			m_sub_cameras = GetComponentsInChildren<Camera> (true);

			m_shake = new RootMotion ();
			m_shake.SetParent (gameObject);
			// Empty slots in the clip array are skipped.
			for (int i = 0; i < m_shake_clip.Length; i ++) {
				AnimationClip clip = m_shake_clip [i];
				if (null == clip) {continue;}

				m_shake.Add (clip);
			}
		}

		/// <summary>
		/// Plays a one-second entry move from a close view at the target's height, pitched to 5
		/// degrees on x, out to the resting size, position and default angles.
		/// </summary>
		public void OnGamePlayEnter() {
			m_anim_playing = true;

			float begin_camera_size = Setting.m_grid_size * 6.0f;

			Vector3 begin_camera_pos = m_target.Transform.position;
			begin_camera_pos.x = m_target_camera_pos.x;
			begin_camera_pos.y += m_offset_height * 0.3f;

			Vector3 begin_camera_angle = m_default_euler_angles;
			begin_camera_angle.x = 5f;

			// Stops any running camera animation first so two coroutines never write the transform
			// in the same frame.
			StopAllCoroutines ();
			StartCoroutine (_CameraAnim (true, 1f, begin_camera_size, m_target_orthographic_size, begin_camera_pos, m_target_camera_pos, begin_camera_angle, m_default_euler_angles));
		}

		/// <summary>
		/// Zooms over half a second from the current camera state toward the result point the stage
		/// reports for the target's position, ending at a size of four grid units.
		/// </summary>
		public void OnTriggerGoal() {
			m_anim_playing = true;

			Vector3 begin_camera_pos = Vector3.zero;
			Type.EDirection dir = Type.EDirection.Left;
			GameSystem.Get ().Stage.GetResult (out dir, out begin_camera_pos, m_target.Transform.position);
			begin_camera_pos.y += Setting.m_grid_size * 0.5f;
			// Shifts half a grid along z: negative for Left, positive for any other direction.
			begin_camera_pos.z += Type.EDirection.Left == dir ? -Setting.m_grid_size * 0.5f : Setting.m_grid_size * 0.5f;

			float end_camera_size = Setting.m_grid_size * 4.0f;

			Vector3 end_camera_pos = begin_camera_pos;
			end_camera_pos.x = m_target_camera_pos.x;
			end_camera_pos.y += m_offset_height * 0.3f;

			Vector3 end_camera_angle = m_default_euler_angles;
			end_camera_angle.x = 5f;

			StopAllCoroutines ();
			StartCoroutine (_CameraAnim (false, 0.5f, m_camera.orthographicSize, end_camera_size, m_transform.position, end_camera_pos, m_transform.eulerAngles, end_camera_angle));
		}

		/// <summary>
		/// Shows the begin state for one frame, then each frame eases a progress rate and
		/// interpolates size, position and Euler angles linearly with it; entry uses ease-in, the
		/// goal move ease-out. Example: begin size 6, end 13 and eased rate 0.5 give 9.5. Once
		/// TimeProgress.Update returns false, the end state is applied exactly and the loop ends.
		/// Unscaled delta time keeps the duration independent of Time.timeScale.
		/// </summary>
		private	IEnumerator 	_CameraAnim(bool enter, float anim_time, float begin_camera_size, float end_camera_size, Vector3 begin_camera_pos, Vector3 end_camera_pos, Vector3 begin_camera_angle, Vector3 end_camera_angle) {
			m_anim_tp.Init (anim_time);

			RefreshTM (begin_camera_size, begin_camera_pos, begin_camera_angle);
			yield return null;

			while(true) {
				if (m_anim_tp.Update (Time.unscaledDeltaTime)) {
					float rate = m_anim_tp.GetProgressRate ();

					if (enter) {
						rate = Easing.EaseIn (rate, EasingType.Cubic);
					} else {
						rate = Easing.EaseOut (rate, EasingType.Cubic);
					}

					float camera_size = begin_camera_size + (end_camera_size - begin_camera_size) * rate;
					Vector3 camera_pos = begin_camera_pos + (end_camera_pos - begin_camera_pos) * rate;
					Vector3 camera_angle = begin_camera_angle + (end_camera_angle - begin_camera_angle) * rate;

					RefreshTM (camera_size, camera_pos, camera_angle);
				} else {
					RefreshTM (end_camera_size, end_camera_pos, end_camera_angle);
					break;
				}

				yield return null;
			}

			// Only the entry animation clears the playing flag here; after the goal move it stays
			// set until Initialize or RefreshTargetTM clears it.
			if (enter) {
				m_anim_playing = false;
			}
		}

		/// <summary>
		/// Computes the resting orthographic size and camera position for the active stage and
		/// applies them. Without an active stage the position stays (10, 0, 0), and the size
		/// formula uses m_camera_size directly.
		/// </summary>
		private void                RefreshTargetTM() {
			m_anim_playing = false;
			
			m_target_orthographic_size = m_default_orthographic_size;

			m_target_camera_pos.x = 10f;
			m_target_camera_pos.y = 0f;
			m_target_camera_pos.z = 0f;

			float camera_size = m_camera_size;
            x2bStage stage = GameSystem.Get().Stage.ActivedStage;
            if (null != stage) {

                // 화면 상하단 컨트롤 UI 영역
                float width = Screen.width;
                float height_ratio = (Screen.height * (m_area_top.position.y - m_area_bottom.position.y) * 0.5f) / width;
                float ui_area_unit = m_camera_size;

                // When the camera is wider than the target aspect by more than the 0.001
                // tolerance, the unit count grows by the ratio: for example, 13 at aspect 0.75
                // against 0.5625 becomes about 17.3.
                if (UIAdjustTM_ScreenAspect.m_target_aspect < m_camera.aspect - 0.001f) {
                    ui_area_unit *= m_camera.aspect / UIAdjustTM_ScreenAspect.m_target_aspect;
                }
                
                camera_size = ui_area_unit;
                // Screen pixels per horizontal unit; it converts the UI markers' positions, scaled
                // by screen height, into world offsets.
                float pixel_unit = width / camera_size;


                // 카메라 Y 축 로컬 위치 보정
                float offset_y_top = Setting.m_grid_size * ((stage.m_column_cnt-2) * 0.5f);
                offset_y_top -= (Screen.height * (m_area_top.position.y * 0.5f)) / pixel_unit;

                float offset_y_bottom = -Setting.m_grid_size * ((stage.m_column_cnt - 2) * 0.5f);
                offset_y_bottom -= (Screen.height * (m_area_bottom.position.y * 0.5f)) / pixel_unit;

                // Centres the camera between the stage's top and bottom edges after each is pushed
                // by its UI area, then lifts it by m_offset_height.
                m_target_camera_pos.y = (offset_y_top + offset_y_bottom) * 0.5f;
                m_target_camera_pos.y += m_offset_height;
            }
			
			// Example: grid size 1, camera_size 13, margin 0.2 and aspect 0.5625 give 1 * (13.2 /
			// 0.5625) * 0.5, about 11.73.
			m_target_orthographic_size = Setting.m_grid_size * ((camera_size + m_camera_size_margin) / m_camera.aspect) * 0.5f;
			
			RefreshTM (m_target_orthographic_size, m_target_camera_pos, m_default_euler_angles);

			BackgroundManager.Get ().ResizeSprite ();
		}

		/// <summary>
		/// Applies size and angles to the main and child cameras, then clamps the requested
		/// position inside a rectangle built from the stage's row and column counts before writing
		/// it. With no active stage the position is written unclamped.
		/// </summary>
		private void				RefreshTM(float camera_size, Vector3 camera_pos, Vector3 camera_angle) {
			m_camera.orthographicSize = camera_size;
			m_transform.eulerAngles = camera_angle;

			if (null != m_sub_cameras) {
				for (int i = 0; i < m_sub_cameras.Length; i ++) {
					m_sub_cameras[i].orthographicSize = camera_size;
				}
			}


			x2bStage stage = GameSystem.Get ().Stage.ActivedStage;
			if (null != stage) {
                Vector2 camera_move_rect_min = Vector2.zero;
                // Horizontal bounds come from the row count and are checked against position z:
                // with grid 1, 10 rows and margin 0.2 they are -4.1 and 4.1.
                camera_move_rect_min.x = Setting.m_grid_size * 0.5f * -(stage.m_row_cnt - 2) - m_camera_size_margin * 0.5f;
                camera_move_rect_min.y = Setting.m_grid_size * 0.5f * -(stage.m_column_cnt - 2) + m_target_camera_pos.y;
                camera_move_rect_min.y -= Setting.m_grid_size * 0.125f;

                Vector2 camera_move_rect_max = Vector2.zero;
                camera_move_rect_max.x = Setting.m_grid_size * 0.5f * (stage.m_row_cnt - 2) + m_camera_size_margin * 0.5f;
                camera_move_rect_max.y = Setting.m_grid_size * 0.5f * (stage.m_column_cnt - 2) + m_target_camera_pos.y;
                camera_move_rect_max.y += Setting.m_grid_size * 0.2f;

                // This is zero at the default pitch; as camera_angle.x moves away from the
                // default, both vertical bounds slide by a share of the resting height.
                float shift_y = m_target_camera_pos.y * (1f - camera_angle.x / m_default_euler_angles.x);
                camera_move_rect_min.y -= shift_y;
                camera_move_rect_max.y -= shift_y;

                // Half-width of the view, reduced back to the target aspect on wider screens so
                // the clamp matches the area used by RefreshTargetTM.
                float camera_radius_size = camera_size * m_camera.aspect;
                if (UIAdjustTM_ScreenAspect.m_target_aspect < m_camera.aspect - 0.001f) {
                    camera_radius_size *= UIAdjustTM_ScreenAspect.m_target_aspect / m_camera.aspect;
                }

                // Example: radius 3 and z -2 against min -4.1 give -5 < -4.1, so z becomes -1.1.
                // If the view is wider than the rectangle, only the min side is enforced.
                if (camera_pos.z - camera_radius_size < camera_move_rect_min.x) {
					camera_pos.z = camera_move_rect_min.x + camera_radius_size;
				} else if (camera_pos.z + camera_radius_size > camera_move_rect_max.x) {
					camera_pos.z = camera_move_rect_max.x - camera_radius_size;
				}
				
                
				// The vertical half-extent is the horizontal one scaled by the stage's
				// column-to-row ratio, each count minus two.
				float camera_pos_rate = (stage.m_column_cnt - 2f) / (stage.m_row_cnt - 2f);
                float camera_radius_size_y = camera_radius_size * camera_pos_rate;
                if (camera_pos.y - camera_radius_size_y < camera_move_rect_min.y) {
					camera_pos.y = camera_move_rect_min.y + camera_radius_size_y;
				} else if (camera_pos.y + camera_radius_size_y > camera_move_rect_max.y) {
					camera_pos.y = camera_move_rect_max.y - camera_radius_size_y;
				}

			}
			m_transform.position = camera_pos;

            // The sound listener copies the final camera pose, so audio follows every camera
            // update.
            GameSystem.Get ().Sound.Listener.transform.position = m_transform.position;
			GameSystem.Get ().Sound.Listener.transform.rotation = m_transform.rotation;
		}

		/// <summary>
		/// Sets the target actor, stops any shake and clears the playing flag; a null target skips
		/// layout, so the camera keeps its current transform.
		/// </summary>
		public void                 Initialize(Actor target) {
			m_target = target;
			m_shake.Stop ();
			m_anim_playing = false;

			if (null != m_target) {
				RefreshTargetTM ();
			}
		}

		/// <summary>
		/// Turning rendering off sets the culling mask to zero; turning it on restores the mask
		/// cached in Awake.
		/// </summary>
		public void                 Render(bool enable) {
			if (enable) {
				m_camera.cullingMask = m_culling_mask;
			} else {
				m_camera.cullingMask = 0;
			}
		}

		/// <summary>
		/// Scales the named shake clip and plays it once for the given time.
		/// </summary>
		public void					Shake(string name, float time, Vector3 scale) {
			m_shake.Scale = scale;
			m_shake.PlayWithTime (name, time, WrapMode.Once);
		}
	}
}
