/*
 * Registers an animation clip taken from the game's object pool on a Unity Animation component. If
 * the base folder has no clip by that name, it tries a shared folder, and it sets the clip's wrap
 * mode before adding it.
 */
using UnityEngine;

namespace CylaNo
{
    public static class AnimationLoader
    {
        public static void Load(UnityEngine.Animation animation, string base_path, string share_path, string name, string new_name, WrapMode wrap)
        {
            string path = base_path + "/" + name;

            // If a state already exists under the source name, the call logs an error and loads
            // nothing, so the clip is never added twice.
            if (null != animation[name])
            {
                Debug.LogError("AnimationLoader.Load ( null != animation[ name ] ) : " + path);
                return;
            }

            AnimationClip clip = GameSystem.Get().ObjectPool.GetResource(path) as AnimationClip;
            if (null == clip)
            {
                if (!string.IsNullOrEmpty(share_path))
                {
                    path = share_path + "/" + name;
                    clip = GameSystem.Get().ObjectPool.GetResource(path) as AnimationClip;
                }

                if (null == clip)
                {
                    Debug.LogWarning("AnimationLoader.Load ( null == clip ) : " + path);
                    return;
                }
            }

            clip.wrapMode = wrap;
            // If new_name is empty, the clip is registered under its source name.
            animation.AddClip(clip, (0 < new_name.Length) ? new_name : name);
        }
    }
}
