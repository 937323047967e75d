/*
 * Plays one background track at a time through an AudioSource that Awake adds to this object. Load
 * fills a dictionary of clips keyed by lower-cased path. Play looks a name up case-insensitively
 * and records it, so IsPlaying and the restart check can compare against it. Unload stops playback
 * and empties the dictionary. Awake must run before Update, Play, Stop, Unload or IsPlaying, since
 * all of them use the AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {
    /// <summary>
    /// BGMプレイヤー.
    /// SoundSystem のオブジェクトに付く. 曲はテーブルのファイル名で呼ぶ( "gameplay" 等 ).
    /// 音量は Setting.m_volume_music を毎フレーム反映する.
    /// </summary>
    public class MusicPlayer : MonoBehaviour {

        private void Awake() {
            m_source = gameObject.AddComponent<AudioSource>();
            m_source.playOnAwake = false;
        }

        private void Update() {

            // 音量反映( SoundSystem.PlayMusic で変わる )
            m_source.volume = Setting.m_volume_music;
        }

        public void Load( x2bObjectPool_data data ) {

            // ロード
            string path = Setting.m_base_path_sfx + data.m_path;
            // The sound-effect base path is prefixed to the entry's path. A path of Title loads
            // Sfx/Title and is stored under the key title.
            AudioClip clip = Resources.Load<AudioClip>( path );
            if ( null == clip ) {
                Debug.LogError( "MusicPlayer.Load ( null == clip ) : " + path );
                return;
            }
            // A repeated path replaces the earlier clip. A failed load returns before this point
            // and leaves the dictionary unchanged.
            m_clips[ data.m_path.ToLower() ] = clip;
        }

        public void Unload() {
            Stop();
            // Clearing the clip after stopping leaves the source with no reference into the
            // emptied dictionary.
            m_source.clip = null;
            m_clips.Clear();
        }

        public void Play( string name, bool loop, bool restart ) {

            // BGMオフ
            if ( !Setting.m_use_music ) {
                return;
            }

            AudioClip clip;
            // Lower-casing the name here matches the keys built in Load.
            if ( !m_clips.TryGetValue( name.ToLower(), out clip ) ) {
                Debug.LogError( "MusicPlayer.Play ( false == m_clips.ContainsKey( name ) ) : " + name );
                return;
            }

            // 同じ曲が再生中なら restart 時のみ頭から
            if ( !restart && IsPlaying( name ) ) {
                // With restart false, the same song keeps its position. A different song, or one
                // that has stopped, falls through and starts from the beginning.
                return;
            }

            m_name = name.ToLower();
            m_source.clip = clip;
            m_source.loop = loop;
            // Set here so the first frame does not play at the old volume while waiting for
            // Update.
            m_source.volume = Setting.m_volume_music;
            m_source.Play();
        }

        public void Stop() {
            m_source.Stop();
            // An empty name makes IsPlaying return false for every name.
            m_name = string.Empty;
        }

        public bool IsPlaying( string name ) {
            // Both checks are needed: a non-looping clip that has ended keeps m_name but is no
            // longer playing.
            return m_source.isPlaying && m_name == name.ToLower();
        }

        private AudioSource m_source;
        private Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();
        private string m_name = string.Empty;      // 再生中の曲名
    }
}
