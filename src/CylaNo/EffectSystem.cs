/*
 * Pools visual-effect players, keyed by the lowercased-path hash, so requests reuse idle
 * instances. Load and LoadEffect instantiate a set number of inactive copies per effect. GetEffect
 * hands out an idle copy, or restarts the oldest copy when all are busy. Update runs every frame
 * and reclaims copies whose playback has finished, whose parent was deactivated or which were
 * destroyed. Each handed-out copy gets a unique m_id, and RemoveUniqueEffect uses it to stop that
 * playback early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CylaNo
{
    public class EffectSystem
    {
        private GameObject m_parent = null;
        /// <summary>
        /// Per-effect lists, ordered so the copy handed out longest ago sits at the front.
        /// </summary>
        private Dictionary<int, List<VfxPlayer>> m_pool = new Dictionary<int, List<VfxPlayer>>();
        /// <summary>
        /// Flat list of every pooled copy, used for per-frame checks, bulk release and destruction.
        /// </summary>
        private List<VfxPlayer> m_pool_list = new List<VfxPlayer>();
        /// <summary>
        /// Source of unique ids. -1 marks a copy that is not in use.
        /// </summary>
        private int m_next_id = 0;

        public void Update()
        {
            for (int n = 0; n < m_pool_list.Count; ++n)
            {
                VfxPlayer vfx = m_pool_list[n];
                if (null == vfx)
                {
                    // 붙어 있던 대상과 함께 파괴됨 : 풀에서 뺀다
                    m_pool_list.RemoveAt( n-- );
                    foreach (List<VfxPlayer> pool in m_pool.Values)
                        pool.Remove( vfx );
                    continue;
                }
                // A copy that is inactive itself is idle, so there is nothing to reclaim.
                if (!vfx.gameObject.activeSelf)
                    continue;
                // This copy is active but sits under an inactive parent, such as a deactivated
                // target it was attached to. It is stopped and moved back under the pool root.
                if (!vfx.gameObject.activeInHierarchy)
                {
                    vfx.Stop();
                    vfx.m_id = -1;
                    vfx.Transform.SetParent( m_parent.transform );
                    vfx.gameObject.SetActive( false );
                    continue;
                }
                // Playback has finished, so the copy is returned to the pool.
                if (!vfx.IsPlaying())
                {
                    vfx.Stop();
                    vfx.m_id = -1;
                    vfx.Transform.SetParent( m_parent.transform );
                    vfx.gameObject.SetActive( false );
                    continue;
                }
            }
        }
        /// <summary>
        /// Every busy copy is stopped and reparented. Copies are not destroyed, so they stay
        /// available.
        /// </summary>
        public void ReleaseAll()
        {
            for (int n = 0; n < m_pool_list.Count; ++n)
            {
                VfxPlayer vfx = m_pool_list[n];
                if (!vfx.gameObject.activeSelf)
                    continue;

                vfx.Stop();
                vfx.m_id = -1;
                vfx.Transform.SetParent( m_parent.transform );
                vfx.gameObject.SetActive( false );
            }
        }
        public void Initialize()
        {
            m_parent = new GameObject( "EffectSystem" );
            GameObject.DontDestroyOnLoad( m_parent );
            m_parent.transform.SetParent( GameSystem.Get().gameObject.transform );
        }
        public IEnumerator Load(x2bObjectPool x2b, System.Action done, System.Action progress_loading )
        {
            if (!GameSystem.Get().LoadingProgress)
                yield return null;

            int num_loading = 0;

            // This uses the same throttle as ActorSystem.Load: at most 3 LoadEffect coroutines run
            // at once, and n-- retries the entry after a frame.
            for (int n = 0; n < x2b.m_effect.Count; ++n )
            {
                if (3 <= num_loading)
                {
                    n--;
                    yield return null;
                    continue;
                }

                num_loading++;
                GameSystem.Get().StartCoroutine( LoadEffect( x2b.m_effect[n].m_path, x2b.m_effect[n].m_size, () =>
                {
                    num_loading--;
                    if (null != progress_loading)
                        progress_loading();
                } ) );
            }

            while(0 < num_loading)
                yield return null;

            if (null != done)
                done();
        }

        public IEnumerator LoadEffect( string file, int size, System.Action done )
        {
            string path = Setting.m_base_path_vfx + file;
            int hash = path.ToLower().GetHashCode();
            yield return GameSystem.Get().ObjectPool.LoadResource( path, hash );

            for (int n = 0; n < size; ++n )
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
            for (int n = 0; n < m_pool_list.Count; ++n )
                GameObject.DestroyImmediate( m_pool_list[n].gameObject );
            m_pool.Clear();
            m_pool_list.Clear();
        }

        private VfxPlayer CreatePool( string path, int hash )
        {
            GameObject resource = GameSystem.Get().ObjectPool.GetResource(path, hash) as GameObject;
            if (null == resource)
                return null;

            // The list for a hash is created even if the component check below fails. GetEffect
            // can then find an empty list and fall through to create a copy.
            if (!m_pool.ContainsKey( hash ))
                m_pool.Add( hash, new List<VfxPlayer>() );

            GameObject new_obj = GameObject.Instantiate( resource );
            GameObject.DontDestroyOnLoad( new_obj );
            if (!new_obj.activeSelf)
                new_obj.SetActive( true );

            VfxPlayer vfx = new_obj.GetComponent<VfxPlayer>();
            // If the prefab has no VfxPlayer, the copy is destroyed right away so it never enters
            // either list.
            if (null == vfx)
            {
                GameObject.DestroyImmediate( new_obj );
                Debug.LogError( "EffectSystem.CreatePool ( null == vfx ) : " + path + " " + hash.ToString() );
                return null;
            }
            // Copies are named by their hash, not by their path.
            new_obj.name = hash.ToString();

            vfx.m_managed = true;
            vfx.Transform.SetParent( m_parent.transform );
            vfx.gameObject.SetActive( false );

            m_pool[hash].Add( vfx );
            m_pool_list.Add( vfx );
            return vfx;
        }

        /// <summary>
        /// -1 asks GetEffect to compute the hash from path. Callers can pass the precomputed hash
        /// to skip the lowercase and hash step.
        /// </summary>
        public VfxPlayer GetEffect(string path, int hash = -1)
        {
            if (-1 == hash)
                hash = path.ToLower().GetHashCode();

            // Only effects that already have a list (through Load or an earlier CreatePool) can be
            // requested. Unknown paths return null and are not loaded.
            if(!m_pool.ContainsKey(hash))
            {
                Debug.LogError( "EffectSystem.GetEffect ( false == m_pool.ContainsKey( hash ) ) : " + path + " " + hash.ToString() );
                return null;
            }

            List<VfxPlayer> pool = m_pool[hash];

            // exist empty
            for (int n = 0; n < pool.Count; ++n )
            {
                VfxPlayer vfx = pool[n];
                if (vfx.gameObject.activeSelf)
                    continue;

                vfx.m_id = m_next_id++;
                vfx.gameObject.SetActive( true );

                // The chosen copy is moved to the end so the list stays ordered from oldest to
                // newest use. For example, [A,B,C] with B idle becomes [A,C,B].
                if (n + 1 < pool.Count)
                {
                    pool.RemoveAt( n );
                    pool.Add( vfx );
                }
                return vfx;
            }

            // When every copy is busy, the oldest copy (at the front) is stopped, given a new id
            // and moved to the back. For example, [A,B,C] becomes [B,C,A]. Any id held for A's
            // previous use no longer matches it.
            if (0 < pool.Count)
            {
                VfxPlayer release = pool[0];
                release.Stop();
                release.m_id = -1;
                release.Transform.SetParent( m_parent.transform );
                release.gameObject.SetActive( false );

                release.m_id = m_next_id++;
                release.gameObject.SetActive( true );
                pool.RemoveAt( 0 );
                pool.Add( release );
                return release;
            }

            // A new copy is only created when the list exists but is empty.
            VfxPlayer new_vfx = CreatePool( path, hash );
            if (null == new_vfx)
                return null;

            new_vfx.m_id = m_next_id++;
            new_vfx.gameObject.SetActive( true );
            Debug.LogError( "EffectSystem.GetEffect ( NewPool ) : " + path + " " + hash.ToString() );
            return new_vfx;
        }

        public bool RemoveUniqueEffect( int unique_id )
        {
            // -1 is the id of any copy not in use, so it must not match.
            if (-1 == unique_id)
                return false;

            for (int n = 0; n < m_pool_list.Count; ++n )
            {
                VfxPlayer vfx = m_pool_list[n];
                if (unique_id != vfx.m_id)
                    continue;

                vfx.Stop();
                vfx.m_id = -1;
                vfx.Transform.SetParent( m_parent.transform );
                vfx.gameObject.SetActive( false );
                return true;
            }
            return false;
        }

        public VfxPlayer Play(string name, int hash, bool attach, Transform target_tm, Vector3 offset )
        {
            VfxPlayer vfx = GetEffect( name, hash );
            if (null != vfx)
            {
                // The copy is placed at the target plus offset. With attach, it is then parented
                // to the target. With worldPositionStays left at its default, it keeps that pose
                // and follows the target afterwards.
                vfx.Transform.localPosition = target_tm.position + offset;
                vfx.Transform.rotation = target_tm.rotation;
                if (attach)
                    vfx.Transform.SetParent( target_tm );
                else
                    vfx.Transform.localRotation = target_tm.rotation;
                vfx.Play();
            }
            return vfx;
        }

        /// <summary>
        /// Plays the effect at a fixed world pose, unattached.
        /// </summary>
        public VfxPlayer Play( string name, int hash, Vector3 pos, Quaternion rot )
        {
            VfxPlayer vfx = GetEffect( name, hash );
            if (null != vfx)
            {
                vfx.Transform.position = pos;
                vfx.Transform.rotation = rot;
                vfx.Play();
            }
            return vfx;
        }
    }
}
