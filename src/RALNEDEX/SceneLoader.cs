/*
 * Switches Unity scenes, optionally by way of a preloader scene. The static LoadScene either loads
 * the target directly or records it in a shared singleton and opens the preloader. A SceneLoader
 * in that scene then finds the pending request on Start and loads the recorded scene
 * asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RALNEDEX
{
    public class SceneLoader : MonoBehaviour
    {
        private Storage storage;

        /// <summary>
        /// Lives in a static field, so it persists across scene loads.
        /// </summary>
        protected class Storage
        {
            private static Storage instance;
            public int sceneIndex;
            public bool loadScene;

            private Storage()
            {
                this.loadScene = false;
                this.sceneIndex = 0;
            }

            public static Storage Instance
            {
                get
                {
                    if (instance == null)
                    {
                        instance = new Storage();
                    }
                    return instance;
                }
            }

            public void clear()
            {
                // Replaces the shared instance instead of resetting fields, so references already
                // held keep their values.
                Storage.instance = new Storage();
            }
        }

        public static void LoadScene(int buildSceneIndex, bool usePreloader = true, bool async = true)
        {
            //preloaderなし
            if (!usePreloader)
            {
                //非同期フラグ
                if (async)
                {
                    SceneManager.LoadSceneAsync(buildSceneIndex);
                }
                else
                {
                    SceneManager.LoadScene(buildSceneIndex);
                }
                return;
            }

            // Must be recorded before the preloader loads, because its Start reads these values.
            var storage = Storage.Instance;
            storage.sceneIndex = buildSceneIndex;
            storage.loadScene = true;

            SceneManager.LoadSceneAsync((int)OGScene.PRELOADER);
        }

        // Start is called before the first frame update
        void Start()
        {
            this.storage = Storage.Instance;
            if (this.storage.loadScene)
            {
                this.StartCoroutine(this.LoadScene());
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        IEnumerator LoadScene()
        {
            // Clearing first stops a later preloader visit from reloading this scene. this.storage
            // still points at the old object, so sceneIndex keeps the requested value.
            this.storage.clear();
            AsyncOperation async = SceneManager.LoadSceneAsync(this.storage.sceneIndex);

            // Yields one frame at a time until loading finishes.
            while (!async.isDone)
            {
                yield return null;
            }
        }
    }
}
