/*
 * Wraps one AudioSource for a pooled sound effect. Initialize adds the source with a clip and a
 * base volume, and Play starts it at that volume. Stop either halts the source at once or, when
 * fade_out is set on a playing source, lets Update lower the volume until it reaches zero and then
 * stops it. Initialize must run before Play, Stop, IsPlaying or a fade, because they all use the
 * source it creates.
 */
using UnityEngine;

namespace CylaNo {
    /// <summary>
    /// 効果音プレイヤー.
    /// SoundSystem がサウンド毎にプールして使い回す.
    /// アタッチ時は SoundSystem が対象の子にするので対象に追従する.
    /// 停止後の回収( 非表示、親戻し )は SoundSystem.Update が行う.
    /// </summary>
    public class SfxPlayer : MonoBehaviour {

        private const float FADE_OUT_TIME = 0.3f;  // フェードアウト時間( 秒 )

        /// <summary>
        /// NonSerialized keeps this out of Unity serialization, so each instance starts at -1.
        /// </summary>
        [System.NonSerialized]
        public int m_id = -1;                       // 再生毎の ID ( 使い回し判定用 )

        public Transform Transform { get { return m_transform; } }

        private void Awake() {
            m_transform = transform;
        }

        private void Update() {

            // フェードアウト
            if ( m_fade_out ) {
                // The step is scaled by m_volume, so a fade always lasts FADE_OUT_TIME. At base
                // volume 0.6 and 0.016 s frames it drops 0.032 per frame, which takes about 19
                // frames. Unscaled time keeps fades running when the time scale is zero.
                m_source.volume -= m_volume * Time.unscaledDeltaTime / FADE_OUT_TIME;
                if ( 0.0f >= m_source.volume ) {
                    // Stop(false) clears the fade flag, so Update stops changing the volume.
                    Stop( false );
                }
            }
        }

        public void Initialize( AudioClip clip, float volume ) {
            m_volume = volume;
            m_source = gameObject.AddComponent<AudioSource>();
            m_source.playOnAwake = false;
            m_source.clip = clip;
            m_source.volume = volume;
        }

        public void Play( bool loop ) {
            m_fade_out = false;
            m_source.loop = loop;
            // Restoring m_volume undoes any partial fade left by an earlier Stop(true).
            m_source.volume = m_volume;
            m_source.Play();
        }

        /// <summary>
        /// 停止.
        /// fade_out : true ならフェードアウトしてから止める
        /// </summary>
        public void Stop( bool fade_out = false ) {
            // A fade starts only on a playing source. Otherwise the call falls through to an
            // immediate stop.
            if ( fade_out && m_source.isPlaying ) {
                m_fade_out = true;
                // The source keeps playing here, and Update finishes the fade and the stop.
                return;
            }
            m_fade_out = false;
            m_source.Stop();
        }

        public bool IsPlaying() {
            return m_source.isPlaying;
        }

        private Transform m_transform;
        private AudioSource m_source;
        private float m_volume = 1.0f;
        private bool m_fade_out = false;
    }
}
