/*
 * Keeps a pool of Actor instances so the game can reuse them instead of creating them on demand.
 * Each instance is in one of two lists: m_pool_wait holds inactive idle actors parented under a
 * shared root, and m_pool_active holds actors that GetActor has handed out. m_pool_release_wait
 * queues actors for release until the end of the next Update or FixedUpdate. Initialize must run
 * first, because pooling and release reparent actors to the root. Load and LoadActor fill the
 * pools, GetActor takes from them with a fallback that instantiates, and ReleaseActor, ReleaseAll
 * and Unload return or destroy instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo
{
    public class ActorSystem
    {
        /// <summary>
        /// Root object that holds idle actors. It is created by Initialize, and every reparenting
        /// below dereferences it.
        /// </summary>
        private GameObject m_parent = null;
        private List<Actor> m_pool_wait = new List<Actor>();
        /// <summary>
        /// Actors handed out by GetActor. They are ticked each frame until they are released.
        /// </summary>
        private List<Actor> m_pool_active = new List<Actor>();
        /// <summary>
        /// Deferred releases. Entries are moved to the wait list only after the active list has
        /// finished its tick loop.
        /// </summary>
        private List<Actor> m_pool_release_wait = new List<Actor>();

        private Player m_player = null;
        public Player Player { get => m_player; set { m_player = value; } }

        public void Update()
        {
            float dt = Time.deltaTime;
            for (int n = 0; n < m_pool_active.Count; ++n)
            {
                Actor actor = m_pool_active[n];
                actor.OnUpdate( dt );
            }

            // Releases queued with reserve=true during the tick above are applied here, after the
            // loop over m_pool_active. This means that list is never shrunk by these releases
            // while it is being iterated.
            for(int n = 0; n < m_pool_release_wait.Count; ++n )
            {
                Actor actor = m_pool_release_wait[n];
                actor.Transform.SetParent( m_parent.transform );
                actor.gameObject.SetActive( false );

                m_pool_active.Remove( actor );
                m_pool_wait.Add( actor );
            }
            m_pool_release_wait.Clear();
        }
        public void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            for (int n = 0; n < m_pool_active.Count; ++n)
            {
                Actor actor = m_pool_active[n];
                actor.OnFixedUpdate( dt );
            }

            for (int n = 0; n < m_pool_release_wait.Count; ++n)
            {
                Actor actor = m_pool_release_wait[n];
                actor.Transform.SetParent( m_parent.transform );
                actor.gameObject.SetActive( false );

                m_pool_active.Remove( actor );
                m_pool_wait.Add( actor );
            }
            m_pool_release_wait.Clear();
        }
        public void ReleaseAll()
        {
            for (int n = 0; n < m_pool_active.Count; ++n)
            {
                Actor actor = m_pool_active[n];
                actor.Transform.SetParent( m_parent.transform );
                actor.gameObject.SetActive( false );

                m_pool_wait.Add( actor );
            }
            m_pool_active.Clear();
            m_pool_release_wait.Clear();
            m_player = null;
        }
        public void Initialize()
        {
            m_parent = new GameObject( "ActorSystem" );
            GameObject.DontDestroyOnLoad( m_parent );
            m_parent.transform.SetParent( GameSystem.Get().gameObject.transform );
        }
        public IEnumerator Load(x2bObjectPool x2b, System.Action done, System.Action progress_loading = null )
        {
            // If the loading-progress flag is off, the loader waits one frame before it starts.
            if (!GameSystem.Get().LoadingProgress)
                yield return null;


            int num_loading = 0;

            // With full preload, every actor listed in x2b is loaded. Otherwise only the currently
            // selected actor is loaded, with one instance.
            if (Setting.m_all_actor_preload)
            {
                for (int n = 0; n < x2b.m_actor.Count; ++n)
                {
                    // This throttles the loader to at most 3 LoadActor coroutines at once. When 3
                    // are running, n-- cancels the loop's ++n, so the same entry is retried after
                    // a frame. For example, entries 0, 1 and 2 start, and entry 3 waits until one
                    // callback decrements num_loading.
                    if (3 <= num_loading)
                    {
                        n--;
                        yield return null;
                        continue;
                    }

                    num_loading++;

                    // Each callback lowers the in-flight count and reports one finished entry to
                    // progress_loading.
                    GameSystem.Get().StartCoroutine( LoadActor( x2b.m_actor[n].m_path, x2b.m_actor[n].m_size, () => 
                    {
                        num_loading--;
                        if (null != progress_loading)
                            progress_loading();
                    } ) );
                }
            }
            else
            {
                num_loading++;
                GameSystem.Get().StartCoroutine( LoadActor( GameData.Get().m_selected_actor.ToString(), 1, () =>
                {
                    num_loading--;
                    if (null != progress_loading)
                        progress_loading();
                } ) );
            }

            // done fires only after every started LoadActor has called back.
            while (0 < num_loading)
                yield return null;

            if (null != done)
                done();
        }

        public IEnumerator LoadActor(string file, int size, System.Action done)
        {
            string path = Setting.m_base_path_actor + file;
            // The key is the hash of the lowercased full path. GetActor builds the same key from
            // the type name, so an instance created on demand finds this resource.
            int hash = path.ToLower().GetHashCode();
            yield return GameSystem.Get().ObjectPool.LoadResource( path, hash );

            // This creates one idle instance per frame, size times over, to spread the
            // instantiation cost across frames.
            for (int n = 0; n < size; ++n)
            {
                CreatePool( path, hash );
                yield return null;
            }

            if (null != done)
                done();
        }

        public IEnumerator UnloadAsync()
        {
            Unload();
            yield return null;
        }
        public void Unload()
        {
            for (int n = 0; n < m_pool_wait.Count; ++n)
                GameObject.DestroyImmediate( m_pool_wait[n].gameObject );
            m_pool_wait.Clear();

            for (int n = 0; n < m_pool_active.Count; ++n)
                GameObject.DestroyImmediate( m_pool_active[n].gameObject );
            m_pool_active.Clear();
            m_pool_release_wait.Clear();
        }

        private Actor CreatePool( string path, int hash )
        {
            GameObject resource = GameSystem.Get().ObjectPool.GetResource(path, hash) as GameObject;
            if (null == resource)
                return null;

            GameObject new_obj = GameObject.Instantiate( resource );
            GameObject.DontDestroyOnLoad( new_obj );
            // The instance is forced active while Initialize runs, even if the prefab was saved
            // inactive. Then it is deactivated and parked as idle.
            if (!new_obj.activeSelf)
                new_obj.SetActive( true );

            Actor actor = new_obj.GetComponent<Actor>();
            // Idle instances are named after their actor type.
            new_obj.name = actor.m_type.ToString();
            actor.Initialize();

            actor.Transform.SetParent( m_parent.transform );
            actor.gameObject.SetActive( false );
            m_pool_wait.Add( actor );
            return actor;
        }
        /// <summary>
        /// Only the wait and active lists are checked. A type counts as loaded once at least one
        /// instance of it exists.
        /// </summary>
        public bool IsLoaded(Type.EActor type)
        {
            for (int n = 0; n < m_pool_wait.Count; ++n)
            {
                if (m_pool_wait[n].m_type == type)
                    return true;
            }
            for (int n = 0; n < m_pool_active.Count; ++n)
            {
                if (m_pool_active[n].m_type == type)
                    return true;
            }
            return false;
        }
        public Actor GetActor(Type.EActor type)
        {
            // exist wait
            for (int n = 0; n < m_pool_wait.Count; ++n)
            {
                Actor actor = m_pool_wait[n];
                // The first idle actor of the requested type is reused. Its facing, rotation and
                // scale are reset so that no leftover state from its last use carries over.
                if (actor.m_type == type)
                {
                    m_pool_active.Add( actor );
                    actor.LookAt = Type.EDirection.Right;
                    actor.Transform.rotation = Quaternion.identity;
                    actor.Transform.localScale = Vector3.one;
                    m_pool_wait.Remove( actor );
                    return actor;
                }
            }

            // When full preload is on, every type is expected to be pooled already, so reaching
            // this point is logged. An instance is still created below.
            if(Setting.m_all_actor_preload)
            {
                Debug.LogError( "ActorSystem.GetActor ( Empty Pool ) : " + type.ToString() );
            }

            // new pool
            string path = Setting.m_base_path_actor + type.ToString();
            // CreatePool returns null if the resource for this path has not been loaded through
            // the object pool.
            Actor new_actor = CreatePool( path, path.ToLower().GetHashCode() );
            if(null == new_actor)
            {
                Debug.LogError( "ActorSystem.GetActor ( null == new_actor ) : " + path );
                return null;
            }

            m_pool_active.Add( new_actor );
            new_actor.LookAt = Type.EDirection.Right;
            new_actor.Transform.rotation = Quaternion.identity;
            new_actor.Transform.localScale = Vector3.one;
            // CreatePool added the new actor to the wait list, so it is taken out again now that
            // it is active.
            m_pool_wait.Remove( new_actor );
            return new_actor;
        }
        public void ReleaseActor(Actor actor, bool reserve = false)
        {
            if (null == actor)
                return;
            // With reserve set, the actor stays active and is only queued. The next Update or
            // FixedUpdate returns it to the wait list. Contains keeps the queue free of
            // duplicates.
            if (reserve)
            {
                if (!m_pool_release_wait.Contains( actor ))
                    m_pool_release_wait.Add( actor );
                return;
            }
            actor.gameObject.SetActive( true );
            actor.Transform.SetParent( m_parent.transform );
            actor.gameObject.SetActive( false );

            // After an immediate release, any queued entry for the same actor is also dropped.
            m_pool_active.Remove( actor );
            m_pool_wait.Add( actor );
            m_pool_release_wait.Remove( actor );
        }
    }
}
