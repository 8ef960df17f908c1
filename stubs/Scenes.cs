// Stand-in for Unity's scene management: a register of named scenes that the host builds in
// code, LoadSceneAsync with progress and allowSceneActivation (activated in request order),
// sceneCount, GetSceneAt, GetRootGameObjects and UnloadSceneAsync. The DontDestroyOnLoad scene
// is not counted. Own code, written from what the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal static readonly List<SceneData> registered = new List<SceneData>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData dont_destroy = new SceneData { name = "DontDestroyOnLoad", build_index = -1 };
        internal static SceneData building_scene;
        internal static SceneData Current { get { return building_scene ?? (loaded.Count > 0 ? loaded[0] : dont_destroy); } }

        internal string name, path;
        internal int build_index;
        internal Action build;

        internal static SceneData Find(string name_or_path)
        {
            return registered.Find(s => s.path == name_or_path || s.name == name_or_path);
        }

        internal SceneData Load()
        {
            var scene = new SceneData { name = name, path = path, build_index = build_index, build = build };
            loaded.Add(scene);
            building_scene = scene;
            World.building++;
            try { build(); }
            finally { World.building--; building_scene = null; }
            Time.LevelLoaded();
            foreach (var go in World.objects.ToArray())
                if (go.transform.parent == null && go.scene_data == scene && go.activeInHierarchy) World.Activate(go);
            return scene;
        }

        internal void Unload()
        {
            loaded.Remove(this);
            foreach (var go in World.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && go.scene_data == this) World.DestroyNow(go);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal SceneData scene;
        internal bool unload;

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data == null ? null : data.name; } }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (var go in World.objects)
                if (!go.destroyed && go.transform.parent == null && go.scene_data == data) roots.Add(go);
            return roots.ToArray();
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        // a load reads for a few frames before it may be activated
        const float READ_PER_FRAME = 0.15f;

        public static int sceneCount { get { return SceneData.loaded.Count; } }

        public static Scene GetSceneAt(int index) { return new Scene(SceneData.loaded[index]); }

        /// <summary>
        /// Completes within the call here: every loaded scene is unloaded and the new one is built
        /// at once, where Unity finishes a LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (var s in SceneData.loaded.ToArray()) s.Unload();
            SceneData.registered[sceneBuildIndex].Load();
        }

        /// <summary>
        /// The mode is ignored: activating the load unloads no scene, unlike Unity, where Single
        /// first unloads the scenes already loaded.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = SceneData.Find(sceneName);
            if (scene == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation { scene = scene };
            operations.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            var scene = SceneData.loaded.Find(s => s.build_index == sceneBuildIndex);
            var op = new AsyncOperation { scene = scene, unload = true };
            operations.Add(op);
            return op;
        }

        internal static void Reset()
        {
            operations.Clear();
            SceneData.registered.Clear();
            SceneData.loaded.Clear();
            SceneData.dont_destroy = new SceneData { name = "DontDestroyOnLoad", build_index = -1 };
        }

        internal static void Progress()
        {
            bool blocked = false;
            foreach (var op in operations.ToArray())
            {
                if (op.unload)
                {
                    if (blocked) continue;
                    if (op.scene != null) op.scene.Unload();
                    op.progress = 1f;
                    op.isDone = true;
                    operations.Remove(op);
                    continue;
                }
                // Progress counts Progress calls at 0.15 each, so 0.15, 0.30 and so on reach the
                // 0.9 cap on the sixth call, where Unity's figure follows the real read.
                op.progress = Mathf.Min(0.9f, op.progress + READ_PER_FRAME);
                if (blocked || op.progress < 0.9f || !op.allowSceneActivation) { blocked = true; continue; }
                op.scene.Load();
                op.progress = 1f;
                op.isDone = true;
                operations.Remove(op);
            }
        }
    }
}
