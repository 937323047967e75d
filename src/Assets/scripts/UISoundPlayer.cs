/*
 * Plays UI sounds by event name. Awake builds a dictionary that maps each child AudioSource's
 * object name, including inactive children, to that source. OnEvent does nothing while sound
 * effects are off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {
    /// <summary>
    /// UIサウンド.
    /// プレハブ "Prefab/UISoundPlayer" の子オブジェクト( 名前 = イベント名 )の AudioSource を鳴らす.
    /// </summary>
    public class UISoundPlayer : MonoBehaviour {

        private void Awake() {
            AudioSource[] sources = GetComponentsInChildren<AudioSource>( true );
            for ( int n = 0; n < sources.Length; n++ ) {
                // If two children share a name, only the later one stays in the dictionary.
                m_sounds[ sources[ n ].gameObject.name ] = sources[ n ];
            }
        }

        public void OnEvent( string name ) {

            // 効果音オフ
            if ( !Setting.m_use_sfx ) {
                return;
            }

            AudioSource source;
            // The lookup needs an exact, case-sensitive name match, unlike MusicPlayer's
            // lower-cased keys.
            if ( !m_sounds.TryGetValue( name, out source ) ) {
                Debug.LogError( "UISoundPlayer.OnEvent ( false == m_sounds.ContainsKey( name ) ) : " + name );
                return;
            }

            source.Play();
        }

        private Dictionary<string, AudioSource> m_sounds = new Dictionary<string, AudioSource>();
    }
}
