// Stand-in for UnityEngine.Resources and SceneManagement: a registry of prefabs by path, blank placeholders
// for art that nothing registered, and scene names mapped to builder methods.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
        static GameObject placeholderRoot;

        /// <summary>Registers an object (usually an inactive prefab) under its Resources path.</summary>
        public static void Register(string path, Object asset) => registry[path] = asset;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (registry.TryGetValue(path, out var found) && found != null)
            {
                if (type.IsInstanceOfType(found)) return found;
                if (found is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            // An unregistered path yields a new placeholder, cached under that path, where Unity's
            // Resources.Load returns null.
            var blank = Placeholder(path, type);
            registry[path] = blank;
            return blank;
        }

        /// <summary>An empty object of the asked type: art that is not here.</summary>
        static Object Placeholder(string path, Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); so.name = path; return so; }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (placeholderRoot == null) { placeholderRoot = new GameObject("Resources (placeholders)"); placeholderRoot.SetActive(false); Object.DontDestroyOnLoad(placeholderRoot); }
                var go = new GameObject(path.Split('/').Last());
                go.transform.SetParent(placeholderRoot.transform, false);
                if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type) ?? go.AddComponent(type);
                return go;
            }
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = path;
            return o;
        }

        /// <summary>
        /// Matches by string prefix over registered paths, placeholders cached by Load included;
        /// Unity loads the assets in the folder at path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => registry.Where(kv => kv.Key.StartsWith(path)).Select(kv => kv.Value).OfType<T>().ToArray();
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest { asset = Load<T>(path) };
        public static void UnloadUnusedAssets() { }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        /// <summary>
        /// Returns every root object, those kept by DontDestroyOnLoad included; Unity keeps those
        /// in a separate scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => GameObject.AllObjects.Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active = new Scene { name = "Start", buildIndex = 0 };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Maps a scene name to the method that builds its objects.</summary>
        public static void RegisterScene(string name, Action builder) => builders[name] = builder;

        public static Scene GetActiveScene() => active;
        public static int sceneCount => 1;
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(int buildIndex) => LoadScene(builders.Keys.ElementAtOrDefault(buildIndex) ?? buildIndex.ToString());
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            // The load happens at once and the old roots are destroyed immediately; Unity finishes
            // LoadScene in the next frame.
            if (mode == LoadSceneMode.Single)
                foreach (var go in GameObject.AllObjects.Where(g => g.transform.parent == null && !Object.keptOnLoad.Contains(g)).ToArray()) Object.DestroyImmediate(go);
            active = new Scene { name = name, buildIndex = builders.Keys.ToList().IndexOf(name) };
            if (builders.TryGetValue(name, out var build)) build();
            else Debug.LogWarning($"Scene '{name}' is not registered");
            sceneLoaded?.Invoke(active, mode);
        }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(name, mode);
            return new AsyncOperation();
        }
    }
}
