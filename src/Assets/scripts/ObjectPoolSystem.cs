/*
 * Keeps a cache of loaded Unity resources keyed by the hash code of their lower-cased path, plus
 * pools of pre-made GameObject instances per resource. Initialize must run first because it
 * creates the root object that pooled instances are parented under. Load and LoadPool fill the
 * cache through LoadResource and then pre-instantiate copies with CreatePool, one per frame.
 * GetGameObject moves an instance from the waiting list to the active list, and ReleaseGameobject
 * moves it back using the hash stored in the instance name. Unload destroys every instance but
 * leaves the resource cache filled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo {

    public class ObjectPoolSystem {

        public void Initialize() {
            m_parent = new GameObject( "ObjectPoolSystem" );
            Object.DontDestroyOnLoad( m_parent );
            // Parented under the GameSystem object so the root object and everything pooled
            // beneath it survive scene changes.
            m_parent.transform.SetParent( GameSystem.Get().gameObject.transform );
        }

        public IEnumerator Load( x2bObjectPool x2b, System.Action done, System.Action progress_loading ) {

            // When progress display is off, one extra frame is yielded before the pools start
            // loading.
            if ( !GameSystem.Get().LoadingProgress ) {
                yield return null;
            }

            int num_loading = 0;
            for ( int nn = 0; nn < x2b.m_pool.Count; nn++ ) {
                // No more than three LoadPool coroutines run at once; when three are in flight, nn
                // is stepped back so the same entry is retried on the next frame instead of being
                // skipped.
                if ( 3 <= num_loading ) {
                    nn--;
                    yield return null;
                } else {
                    num_loading++;
                    // The completion callback frees a loading slot and reports one finished pool,
                    // so progress_loading fires once per entry in x2b.m_pool.
                    GameSystem.Get().StartCoroutine( LoadPool( x2b.m_pool[ nn ].m_path, x2b.m_pool[ nn ].m_size, ()=>{
                        num_loading--;
                        if ( null != progress_loading ) {
                            progress_loading();
                        }
                    } ) );
                }
            }

            // Waits for the last coroutines started by the loop, which can still be running after
            // the loop ends.
            while ( 0 < num_loading ) {
                yield return null;
            }

            if ( null != done ) {
                done();
            }
        }

        public IEnumerator LoadPool( string file, int size, System.Action done ) {

            // ロード
            int hash = file.ToLower().GetHashCode();
            yield return LoadResource( file, hash );

            // プーリング
            for ( int nn=0; nn<size; nn++ ) {
                // Instances are created one per frame; if the resource did not load or is not a
                // GameObject, CreatePool returns null and nothing is pooled, but done is still
                // called.
                CreatePool( file, hash );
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

        /// <summary>
        /// Instances handed out by GetGameObject and not yet released are destroyed too; cached
        /// resources in m_pool_res are kept.
        /// </summary>
        public void Unload() {

            foreach ( var pool in m_pool_wait ) {
                for ( int n = 0; n < pool.Value.Count; n++ ) {
                    Object.DestroyImmediate( pool.Value[ n ] );
                }
                pool.Value.Clear();
            }
            m_pool_wait.Clear();

            foreach ( var pool in m_pool_active ) {
                for ( int n = 0; n < pool.Value.Count; n++ ) {
                    Object.DestroyImmediate( pool.Value[ n ] );
                }
                pool.Value.Clear();
            }
            m_pool_active.Clear();
        }

        /// <summary>
        /// A hash of -1 means the hash is worked out here from the lower-cased path, giving the
        /// same key as the other lookup methods.
        /// </summary>
        public IEnumerator LoadResource( string path, int hash = -1 ) {
            if ( -1 == hash ) {
                hash = path.ToLower().GetHashCode();
            }
            if ( Setting.m_use_async_load ) {
                // 非同期
                if ( m_pool_res.ContainsKey( hash ) ) {
                    yield break;
                }
                ResourceRequest request = Resources.LoadAsync( path );
                while( !request.isDone ) {
                    yield return null;
                }
                // 同じパスを並行してロードした場合は先に登録された方を使う
                if ( null == request.asset || m_pool_res.ContainsKey( hash ) ) {
                    yield break;
                }
                m_pool_res.Add( hash, request.asset );

            } else {
                // 同期
                if ( m_pool_res.ContainsKey( hash ) ) {
                    yield break;
                }
                Object res = Resources.Load( path );
                if ( null == res ) {
                    yield break;
                }
                m_pool_res.Add( hash, res );
            }

            yield return null;
        }

        /// <summary>
        /// A miss with a non-empty path loads synchronously and caches the result even when it is
        /// null, so later calls return null from the cache without logging again.
        /// </summary>
        public Object GetResource( string path, int hash = -1 ) {
            if ( -1 == hash ) {
                hash = path.ToLower().GetHashCode();
            }
            if ( m_pool_res.ContainsKey( hash ) ) {
                return m_pool_res[ hash ];
            } else {
                // 未ロードの場合は即時ロード
                if ( !string.IsNullOrEmpty( path ) ) {
                    Object res = Resources.Load( path );
                    m_pool_res.Add( hash, res );
                    if ( null == res ) {
                        UnityEngine.Debug.LogError( "ObjectPoolSystem.GetResource ( null == res ) : "+path + " " + hash.ToString() );
                    }
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the first object stored under a hash; a second add is logged and ignored.
        /// </summary>
        public void AddResource( Object res, string path, int hash = -1 ) {
            if ( -1 == hash ) {
                hash = path.ToLower().GetHashCode();
            }
            if ( m_pool_res.ContainsKey( hash ) ) {
                Debug.LogError( "ObjectPoolSystem.AddResource ( true == m_pool_res.ContainsKey( hash ) ) : " + path + " " + hash.ToString() );
                return;
            }
            m_pool_res.Add( hash, res );
        }

        /// <summary>
        /// Needs the resource already cached under hash as a GameObject, and returns null
        /// otherwise; path is not used for the lookup.
        /// </summary>
        public GameObject CreatePool( string path, int hash ) {

            // ロード確認
            if ( !m_pool_res.ContainsKey( hash ) ) {
                return null;
            }
            GameObject obj = m_pool_res[hash] as GameObject;
            if ( null == obj ) {
                return null;
            }

            // addr
            if ( !m_pool_wait.ContainsKey( hash ) ) {
                // The waiting and active dictionaries always get a list for a hash together, so
                // code that finds one key can index the other.
                m_pool_wait.Add( hash, new List<GameObject>() );
                m_pool_active.Add( hash, new List<GameObject>() );
            }

            // 生成
            GameObject inst = GameObject.Instantiate( obj );
            // A prefab saved inactive is switched on once so its components wake up before the
            // copy is hidden for pooling.
            if ( !inst.activeSelf ) {
                inst.SetActive( true );
            }
            // ReleaseGameobject parses this name back into the hash, so a pooled instance must not
            // be renamed.
            inst.name = hash.ToString();

            Object.DontDestroyOnLoad( inst );

            // 親子付け
            inst.transform.SetParent( m_parent.transform );

            // 非表示
            inst.SetActive( false );

            // プール登録
            m_pool_wait[hash].Add( inst );

            return inst;
        }

        /// <summary>
        /// A hash whose resource is cached but never pooled gets empty lists here, and the empty
        /// waiting list is filled below.
        /// </summary>
        public GameObject GetGameObject( int hash ) {

            if ( !m_pool_wait.ContainsKey( hash ) ) {
                if ( m_pool_res.ContainsKey( hash ) ) {
                    m_pool_wait.Add( hash, new List<GameObject>() );
                    m_pool_active.Add( hash, new List<GameObject>() );
                } else {
                    Debug.LogError( "ObjectPoolSystem.GetGameObject ( ( false == m_pool_wait.ContainsKey( hash ) ) : " + hash.ToString() );
                    return null;
                }
            }

            // 未ロードの場合は即時ロード
            List<GameObject> pool = m_pool_wait[hash];
            if ( pool.Count == 0 ) {
                // CreatePool adds the new instance to the same list object held in pool, so
                // pool[0] is valid after this call.
                if ( null == CreatePool( "", hash ) ) {
                    return null;
                }
            }
            // The instance is returned still inactive and detached from the pool root; the caller
            // has to activate it.
            GameObject obj = pool[0];
            pool.Remove( obj );
            m_pool_active[hash].Add( obj );

            // 他のシーンから呼べるように.
            obj.transform.SetParent( null );
            obj.SetActive( false );

            return obj;
        }

        /// <summary>
        /// inst must be an instance created by this pool and still carrying its hash as its name;
        /// any other name makes int.Parse throw.
        /// </summary>
        public void ReleaseGameobject( GameObject inst ) {
            if ( null == inst || null == m_parent ) {
                Debug.LogError( "ObjectPoolSystem.ReleaseGameobject ( null == inst || null == m_parent )" );
                return;
            }
            int hash = int.Parse( inst.name );
            if ( !m_pool_wait.ContainsKey( hash ) ) {
                Debug.LogError( "ObjectPoolSystem.ReleaseGameobject ( false == m_pool_wait.ContainsKey( hash ) ) : " + inst.name );
                return;
            }
            // Moved back to the waiting list and under the pool root so GetGameObject can hand it
            // out again.
            m_pool_wait[hash].Add( inst );
            m_pool_active[hash].Remove( inst );

            // 親子付け
            inst.transform.SetParent( m_parent.transform );

            // 非表示
            inst.SetActive( false );
        }

        /// <summary>
        /// Maps path hash to the loaded asset; the entry may hold null when a synchronous load
        /// failed.
        /// </summary>
        private Dictionary<int, Object> m_pool_res = new Dictionary<int, Object>();
        private Dictionary<int, List<GameObject>> m_pool_wait = new Dictionary<int, List<GameObject>>();
        private Dictionary<int, List<GameObject>> m_pool_active = new Dictionary<int, List<GameObject>>();
        private GameObject m_parent;
    }
}
