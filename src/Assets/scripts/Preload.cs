/*
 * Runs the switch from the current scene into the selected game scene behind a loading screen.
 * Load sets IsLoading and starts _Load on the GameSystem, which opens the loading scene, keeps its
 * camera and canvas alive, then loads the game scene and the game data at the same time. Progress
 * reported by the data load drives the loading panel. After both finish it fades out, removes the
 * loading screen objects, raises the IngameSceneLoaded event and clears IsLoading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CylaNo {
    /// <summary>
    /// プリロード.
    /// </summary>
    public class Preload {

        private const float m_loading_wait_time = 2f;
        private bool m_loading = false;
        public bool IsLoading { get { return m_loading; } }

        /// <summary>
        /// IsLoading stays true for the whole coroutine, including the last fade wait.
        /// </summary>
        public void Load() {
            m_loading = true;
            GameSystem.Get().StartCoroutine( _Load() );
        }

        private IEnumerator _Load() {

            yield return null;
            yield return null;
            SceneManager.LoadScene( "loading" );
            // ロードされるまで待つ
            yield return null;

            GameObject loading_camera;
            GameObject loading_canvas;
            // Polls each frame until both loading scene objects exist, because the scene is not
            // usable in the frame LoadScene is called.
            while ( true ) { 
                loading_camera = GameObject.Find( "LoadingCamera" );
                loading_canvas = GameObject.Find( "LoadingCanvas" );
                if ( null != loading_camera && null != loading_canvas ) {
                    // ロード完了
                    break;
                }
                yield return null;
            }

            // Kept alive so the loading screen stays up while LoadSceneAsync replaces the loading
            // scene.
            Object.DontDestroyOnLoad( loading_camera );
            Object.DontDestroyOnLoad( loading_canvas );

            // 黒ブレンドアウト
            GameSystem.Get().EyeCatchFade( true, Setting.m_scene_fade_time, Color.clear );
            // Realtime waits are used so the sequence still advances if the time scale is changed.
            yield return new WaitForSecondsRealtime( Setting.m_scene_fade_time );

            // ウエイト
            yield return new WaitForSecondsRealtime( m_loading_wait_time );

            // ゲームシーンロード
            AsyncOperation async_op = SceneManager.LoadSceneAsync( GameSystem.Get().SelectedScene );
            yield return null;

            // ゲームデータロード
            bool loaded = false;
            int total_loading = 0;
            int progress_loading = 0;
            // The second callback adds to the expected total and the third counts finished steps;
            // StartCoroutine runs Load up to its first yield at once, so totals reported before
            // that yield are already counted below.
            GameSystem.Get().StartCoroutine(
                GameSystem.Get().Load( ()=> { 
                    loaded = true;
                }, (v)=> {
                    total_loading += v;
                }, ()=>{
                    progress_loading++;
                } )
            );

            PanelLoading panel_loading =loading_canvas.GetComponentInChildren<PanelLoading>();
            panel_loading.OnProgress( 0, total_loading );
            // Both conditions must clear; for example, with total_loading 10 and four finished
            // steps the panel shows 4 of 10 until the scene and the data are both done.
            while ( !async_op.isDone || !loaded ) {
                if ( GameSystem.Get().LoadingProgress ) {
                    panel_loading.OnProgress( progress_loading, total_loading );
                }
                yield return null;
            }
            // Forces a full bar even when progress updates were skipped because LoadingProgress is
            // off.
            panel_loading.OnProgress( total_loading, total_loading );

            // 白ブレンドアウト
            GameSystem.Get().EyeCatchFade( true, Setting.m_scene_fade_time, Setting.m_eyecatch_color );
            yield return new WaitForSecondsRealtime( Setting.m_scene_fade_time );

            // キャプチャしたLoadingシーン削除
            Object.DestroyImmediate( loading_camera );
            Object.DestroyImmediate( loading_canvas );

            // 読み込み終了
            GameSystem.OnGameEvent( "IngameSceneLoaded" );

            System.GC.Collect();

            yield return new WaitForSecondsRealtime( Setting.m_scene_fade_time );

            m_loading = false;
        }
    }
}
