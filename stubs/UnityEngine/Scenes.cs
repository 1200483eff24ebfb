// Stand-in for the Unity engine: scenes, the scene manager and asynchronous operations.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Done on the frame after it was started (scene loads happen at the start of the next Engine.Frame()).</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// There is no progress or allowSceneActivation here, unlike Unity's AsyncOperation.
        /// </summary>
        public bool isDone { get; private set; }
        internal void Complete() => isDone = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly Engine.SceneData data;
        internal Scene(Engine.SceneData data) { this.data = data; }
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        /// <summary>Root objects, active and inactive, in creation order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            if (d == null) return new GameObject[0];
            return Engine.objects.Where(g => !g.destroyed && g.sceneData == d && g.transform.parent == null).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene o) => data == o.data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => data?.handle ?? 0;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static void ClearHandlers() { sceneLoaded = null; activeSceneChanged = null; }
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => Raise(() => sceneLoaded?.Invoke(s, m));
        internal static void RaiseActiveSceneChanged(Scene a, Scene b) => Raise(() => activeSceneChanged?.Invoke(a, b));
        static void Raise(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int i = Engine.IndexOf(sceneName);
            if (i < 0) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return null; }
            return Engine.RequestLoad(i, mode);
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestLoad(sceneBuildIndex, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.RequestUnload(Engine.loadedScenes.FirstOrDefault(s => s.name == sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Engine.RequestUnload(scene.data);
    }
}
