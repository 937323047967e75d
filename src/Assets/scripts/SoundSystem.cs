/*
 * Plays sound effects from pools of SfxPlayer objects, and owns the audio listener, the music
 * player and the UI sound player. Initialize must run before Load or Unload because it creates the
 * root object and MusicPlayer. Load caches each effect's clip in the ObjectPool system and builds
 * a fixed number of inactive players for it. GetSound or Play hand out an idle player, taking the
 * oldest one if none is idle, and Update returns finished players to the pool every fourth frame.
 * The same players are held both in per-hash lists and in one flat list, and removal has to update
 * both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {
    /// <summary>
    /// サウンドシステム.
    /// WARNING : スクリプトオブジェクトでは動かないので注意!
    ///           理由 -> スクリプトオブジェクト演奏中にオーディオリスナーが無くなるから
    /// </summary>
    public class SoundSystem {

        public GameObject Listener { get { return m_listener; } }
        public MusicPlayer Music { get { return m_music; } }    // BGM制御
        public UISoundPlayer UI { get { return m_ui_sound; } }  // UIサウンド

        public void Update() {

            // 一定間隔で確認、リソース解放稼働
            if ( 3 == ( Time.frameCount % 4 ) ) {
                for ( int n = 0; n < m_pool_list.Count; n++ ) {
                    SfxPlayer player = m_pool_list[ n ];
                    // Unity's equality reports a destroyed player as null, which happens when it
                    // was attached to an object that was destroyed; n is stepped back so the next
                    // entry is not skipped.
                    if ( null == player ) {
                        // アタッチ先と一緒に破棄された : プールから外す
                        m_pool_list.RemoveAt( n-- );
                        foreach ( List<SfxPlayer> pool in m_pool.Values ) {
                            pool.Remove( player );
                        }
                        continue;
                    }
                    if ( player.gameObject.activeSelf ) {
                        // An idle player is marked by id -1, placed back under the root and
                        // deactivated; GetSound treats an inactive object as free.
                        if ( !player.IsPlaying() ) {
                            player.Stop();
                            player.m_id = -1;
                            player.Transform.SetParent( m_parent.transform );
                            player.gameObject.SetActive( false );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ゲームオプジェクトに紐づく全てのサウンドを解除.
        /// </summary>
        public void ReleaseAll() {
            // Unlike Update, this returns every active player to the pool, including ones still
            // playing.
            for ( int n = 0; n < m_pool_list.Count; n++ ) {
                SfxPlayer player = m_pool_list[n];
                if ( player.gameObject.activeSelf ) {
                    player.Stop();
                    player.m_id = -1;
                    player.Transform.SetParent( m_parent.transform );
                    player.gameObject.SetActive( false );
                }
            }
        }

        public void Initialize() {

            // 親
            m_parent = new GameObject( "SoundSystem" );
            Object.DontDestroyOnLoad( m_parent );
            m_parent.transform.SetParent( GameSystem.Get().gameObject.transform );

            // 音を受信
            m_listener = new GameObject( "SoundListener" );
            // The listener lives under the root, which is kept across scene loads, so sound can
            // still be heard when scene objects are destroyed.
            m_listener.AddComponent<AudioListener>();
            m_listener.transform.SetParent( m_parent.transform );

            // BGMプレイヤー
            m_music = m_parent.AddComponent<MusicPlayer>();
        }

        public IEnumerator Load( x2bObjectPool x2b, System.Action done, System.Action progress_loading ) {
        
            // UIサウンド作成
            GameObject obj = Resources.Load<GameObject>( "Prefab/UISoundPlayer" );
            // When the prefab is missing, UI stays null and loading continues.
            if ( null != obj ) {
               GameObject player = GameObject.Instantiate( obj );
               player.name = "UISoundPlayer";
               player.transform.SetParent( m_parent.transform );
               m_ui_sound = player.GetComponent<UISoundPlayer>();
            }
            yield return null;

            if ( !GameSystem.Get().LoadingProgress ) {
                yield return null;
            }

            // SFX
            int num_loading = 0;
            for ( int nn = 0; nn < x2b.m_sound.Count; nn++ ) {
                // At most three LoadSound coroutines run together; stepping nn back retries the
                // same entry on the next frame.
                if ( 3 <= num_loading ) {
                    nn--;
                    yield return null;
                } else {
                    num_loading++;
                    GameSystem.Get().StartCoroutine( LoadSound(
                            x2b.m_sound[nn].m_path, x2b.m_sound[nn].m_size, x2b.m_sound[ nn ].m_volume, ()=> {
                                num_loading--;
                                if ( null != progress_loading ) {
                                progress_loading();
                                }
                            }
                        ) );
                }
            }

            while ( 0 < num_loading ) {
                yield return null;
            }

            // Music
            {
                // Music tracks are loaded one per frame after all effects, each counted as one
                // progress step.
                for ( int nn = 0; nn < x2b.m_music.Count; nn++ ) {
                    m_music.Load( x2b.m_music[ nn ] );
                    if ( null != progress_loading ) {
                        progress_loading();
                    }
                    yield return null;
                }
            }

            if ( null != done ) {
                done();
            }
        }

        public IEnumerator LoadSound( string file, int size, float volume, System.Action done ) {

            // ロード
            string path = Setting.m_base_path_sfx + file;
            // The key is built from the full path, so GetSound must be given that same path or its
            // hash.
            int hash = path.ToLower().GetHashCode();
            // The clip is shared through the ObjectPool cache; a path that is already cached is
            // logged and the existing entry is kept, and players are still created below.
            GameSystem.Get().ObjectPool.AddResource( Resources.Load( path ) as AudioClip, path, hash );
            yield return null;

            // プーリング
            for ( int nn = 0; nn < size; nn++ ) {
                CreatePool( path, hash, volume );
                yield return null;
            }

            if ( null != done ) {
                done();
            }
        }

        public IEnumerator UnloadAsync() {
            Unload();
            yield return null;
        }

        public void Unload() {

            // BGM
            m_music.Unload();

            // プール
            for ( int n = 0; n < m_pool_list.Count; n++ ) {
                // The root, listener and UI player are not destroyed here, so Load can follow
                // without Initialize.
                Object.DestroyImmediate( m_pool_list[ n ].gameObject );
            }
            m_pool.Clear();
            m_pool_list.Clear();
        }

        private SfxPlayer CreatePool( string path, int hash, float volume ) {

            // ロード確認
            AudioClip clip = GameSystem.Get().ObjectPool.GetResource( path, hash ) as AudioClip;
            if ( null == clip ) {
                return null;
            }

            // addr
            if ( !m_pool.ContainsKey( hash ) ) {
                m_pool.Add( hash, new List<SfxPlayer>() );
            }

            // 生成
            GameObject wrk = new GameObject( hash.ToString() );
            Object.DontDestroyOnLoad( wrk );
            SfxPlayer player = wrk.AddComponent<SfxPlayer>();
            player.Initialize( clip, volume );
            player.Transform.SetParent( m_parent.transform );
            player.gameObject.SetActive( false );

            // プール登録
            m_pool[hash].Add( player );
            m_pool_list.Add( player );

            return player;
        }

        /// <summary>
        /// The returned player is inactive; Play activates it and places it at the target.
        /// </summary>
        public SfxPlayer GetSound( string path, int hash = -1 ) {

            if ( -1 == hash ) {
                hash = path.ToLower().GetHashCode();
            }

            // ロード済みか確認
            // アドレスがあるか
            if ( !m_pool.ContainsKey( hash ) ) {
                Debug.LogError( "SoundSystem.GetSound ( false == m_pool.ContainsKey( hash ) ) : " + path + " " + hash.ToString() );
                return null;
            }

            // ロード済み
            List<SfxPlayer> pool = m_pool[hash];
            // The list can become empty once Update has removed players that were destroyed
            // together with their parent.
            if ( pool.Count == 0 ) {
                // プールから取得できない
                return null;
            }

            // 待機中のものがあればそれを返す
            for ( int n = 0; n < pool.Count; n++ ) {
                SfxPlayer player = pool[n];
                if ( !player.gameObject.activeSelf ) {
                    // Moving the chosen player to the end keeps the list ordered from the
                    // longest-unused to the most recently handed-out player.
                    pool.Remove( player );
                    pool.Add( player );
                    // Each hand-out gets a new id, which tells it apart from earlier uses of the
                    // same player.
                    player.m_id = m_next_id++;
                    return player;
                }
            }

            // 強制取得
            SfxPlayer res = pool[0];
            pool.Remove( res );
            pool.Add( res );
            res.Stop( false );
            res.m_id               = m_next_id++;
            res.gameObject.SetActive( false );  // Stopで呼ばれている筈だが念のため
            res.Transform.SetParent( m_parent.transform );
            return res;
        }

        public void PlayMusic(string name, bool loop = true, bool restart = false, float volume = 1f )
        {
            // Overwrites the shared music volume each call; for example, a default of 0.8 with
            // volume 0.5 gives 0.4.
            Setting.m_volume_music = Setting.m_volume_music_default * volume;
            // A track already playing under this name is left running unless restart is set.
            if ( !GameSystem.Get().Sound.Music.IsPlaying( name ) || restart ) {
                GameSystem.Get().Sound.Music.Stop();
                GameSystem.Get().Sound.Music.Play( name, loop, restart );
            }
        }

        public void StopMusic() {
            GameSystem.Get().Sound.Music.Stop();
        }

        /// <summary>
        /// target_tm is read without a null check; when attach is true the player follows the
        /// target and is destroyed with it if the target is destroyed.
        /// </summary>
        public SfxPlayer Play( string name, int hash, bool loop, bool attach, Transform target_tm ) {

            SfxPlayer player = GetSound( name, hash );

            if ( null != player ) {
                player.gameObject.SetActive( true );
                player.Transform.position = target_tm.position;
                if ( attach ) {
                    player.Transform.SetParent( target_tm );
                }
                player.Play( loop );
            }
            return player;
        }

        private Dictionary<int, List<SfxPlayer>> m_pool = new Dictionary<int, List<SfxPlayer>>();
        /// <summary>
        /// Flat list of every player, scanned by Update and ReleaseAll; it holds the same players
        /// as the lists in m_pool.
        /// </summary>
        private List<SfxPlayer> m_pool_list = new List<SfxPlayer>();
        private GameObject m_parent;
        private GameObject m_listener;              // オーディオリスナー
        private MusicPlayer m_music;                // BGM制御
        private UISoundPlayer m_ui_sound;           // UIサウンド
        /// <summary>
        /// Increases on every hand-out from GetSound and is never reset.
        /// </summary>
        private int m_next_id = 0;
    }
}
