// Stand-in for the Unity engine API, so the game's scripts build and run without Unity.
// Scenes are rebuilt by builders that the host registers under the scene's name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<string> order = new List<string>();
        private static Scene active = new Scene { name = "", buildIndex = -1 };

        /// <summary>Host side: the code that builds the named scene's objects.</summary>
        public static void Register(string name, Action build)
        {
            if (!builders.ContainsKey(name)) order.Add(name);
            builders[name] = build;
        }

        /// <summary>Host side: builds the named scene now, as pressing Play does.</summary>
        public static void Start(string name)
        {
            Engine.NewScene();
            active = new Scene { name = name, buildIndex = order.IndexOf(name) };
            builders[name]();
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return;
            }
            Engine.LoadAtEndOfFrame(() =>
            {
                Engine.ClearScene();
                active = new Scene { name = sceneName, buildIndex = order.IndexOf(sceneName) };
                build();
            });
        }
    }
}
