/*
 * Shuts the game down in order: it swaps to an empty scene, unloads the pooling, sound, stage and
 * resource systems one frame later, and then quits. It runs as a coroutine on GameSystem, so the
 * frames between steps can pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CylaNo
{
    public class Exiting
    {
        public void Exit()
        {
            GameSystem.Get().StartCoroutine( _Exit() );
        }

        private IEnumerator _Exit()
        {
            yield return null;

            SceneManager.LoadScene("empty", LoadSceneMode.Single );

            yield return null;

            // The empty scene has been loaded by now, so the pooled objects are unloaded here.
            GameSystem.Get().Actor.Unload();
            GameSystem.Get().Effect.Unload();
            GameSystem.Get().Sound.Unload();
            GameSystem.Get().Stage.Unload();
            GameSystem.Get().ObjectPool.Unload();

            yield return null;

            Application.Quit();
        }
    }
}
