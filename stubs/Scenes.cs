// A stand-in for the Unity engine, written for this project; not Unity's code.
// Scenes: Host.Scenes holds the code that builds each scene; loads and asynchronous unloads are
// applied at the start of the next frame.

using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Tracks loaded scenes in memory and applies queued loads and unloads when Host calls
    /// ApplyPending at the start of a frame. Scene content comes from Host.BuildScene, not from
    /// scene files.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal bool loaded;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }

    public struct Scene
    {
        internal SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name => m_Data?.name;

        public bool isLoaded => m_Data != null && m_Data.loaded;

        public bool IsValid() => m_Data != null;

        public override string ToString() => name ?? "(invalid scene)";
    }

    public static class SceneManager
    {
        private sealed class PendingOperation
        {
            public string name;
            public bool unload;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<PendingOperation> s_Pending = new List<PendingOperation>();
        private static SceneData s_Active;

        // The scene of objects created while no scene is loaded.
        private static SceneData s_Implicit;

        public static int sceneCount => s_Loaded.Count;

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneData());
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count)
            {
                throw new ArgumentException("SceneManager.GetSceneAt: index out of range.");
            }
            return new Scene(s_Loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData scene in s_Loaded)
            {
                if (scene.name == name)
                {
                    return new Scene(scene);
                }
            }
            return new Scene(null);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Enqueue(sceneName, false, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Enqueue(sceneName, false, mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Unity refuses to unload the last loaded scene and logs a warning instead. This stub
            // queues that unload, and ApplyPending removes the scene, so GetActiveScene then falls
            // back to the implicit scene.
            if (!GetSceneByName(sceneName).isLoaded && !IsPendingLoad(sceneName))
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            return Enqueue(sceneName, true, LoadSceneMode.Single);
        }

        // Synchronous: the scene leaves the list and its objects are destroyed at once.
        public static bool UnloadScene(string sceneName)
        {
            SceneData scene = Find(sceneName);
            if (scene == null)
            {
                return false;
            }
            Unload(scene);
            return true;
        }

        private static SceneData Find(string sceneName)
        {
            foreach (SceneData scene in s_Loaded)
            {
                if (scene.name == sceneName)
                {
                    return scene;
                }
            }
            return null;
        }

        private static bool IsPendingLoad(string sceneName)
        {
            foreach (PendingOperation op in s_Pending)
            {
                if (!op.unload && op.name == sceneName)
                {
                    return true;
                }
            }
            return false;
        }

        private static AsyncOperation Enqueue(string sceneName, bool unload, LoadSceneMode mode)
        {
            PendingOperation op = new PendingOperation
            {
                name = sceneName,
                unload = unload,
                mode = mode,
                operation = new AsyncOperation(),
            };
            s_Pending.Add(op);
            return op.operation;
        }

        private static void Unload(SceneData scene)
        {
            s_Loaded.Remove(scene);
            scene.loaded = false;
            if (ReferenceEquals(s_Active, scene))
            {
                s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            }
            Host.DestroySceneObjects(scene);
        }

        internal static SceneData ActiveSceneData()
        {
            if (s_Active != null)
            {
                return s_Active;
            }
            if (s_Implicit == null)
            {
                s_Implicit = new SceneData("") { loaded = true };
            }
            return s_Implicit;
        }

        // Called by Host at the start of a frame. Requests made while these run wait for the next frame.
        internal static void ApplyPending()
        {
            if (s_Pending.Count == 0)
            {
                return;
            }
            PendingOperation[] ops = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (PendingOperation op in ops)
            {
                if (op.unload)
                {
                    SceneData scene = Find(op.name);
                    if (scene != null)
                    {
                        Unload(scene);
                    }
                    op.operation.isDone = true;
                    continue;
                }
                SceneData loaded = new SceneData(op.name) { loaded = true };
                if (op.mode == LoadSceneMode.Single)
                {
                    foreach (SceneData old in s_Loaded.ToArray())
                    {
                        old.loaded = false;
                        Host.DestroySceneObjects(old);
                    }
                    s_Loaded.Clear();
                    if (s_Implicit != null)
                    {
                        Host.DestroySceneObjects(s_Implicit);
                        s_Implicit = null;
                    }
                    s_Loaded.Add(loaded);
                    s_Active = loaded;
                    Time.ResetLevelTime();
                }
                else
                {
                    s_Loaded.Add(loaded);
                    if (s_Active == null)
                    {
                        s_Active = loaded;
                    }
                }
                Host.BuildScene(loaded);
                op.operation.isDone = true;
            }
        }

        internal static void ResetState()
        {
            foreach (SceneData scene in s_Loaded)
            {
                scene.loaded = false;
            }
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Implicit = null;
        }
    }
}
