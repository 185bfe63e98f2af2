// Stand-in for the Unity engine: scene loading; scenes are builders the host registers by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static string _pendingScene;

        /// <summary>The name of the scene loaded last (null before any load).</summary>
        public static string CurrentSceneName { get; private set; }

        /// <summary>Stand-in only: registers the code that builds the scene with this name.</summary>
        public static void Register(string name, Action build)
        {
            _builders[name] = build;
        }

        /// <summary>Loads the scene at the end of the current frame (at once when called outside a frame).</summary>
        public static void LoadScene(string sceneName)
        {
            if (!_builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered.");
                return;
            }
            _pendingScene = sceneName;
            if (!EngineLoop.InFrame)
            {
                ProcessPendingLoad();
            }
        }

        /// <summary>Stand-in only: same as EngineLoop.Reset.</summary>
        public static void Reset()
        {
            EngineLoop.Reset();
        }

        internal static void ProcessPendingLoad()
        {
            if (_pendingScene == null)
            {
                return;
            }
            string name = _pendingScene;
            _pendingScene = null;
            foreach (var go in EngineLoop.AllGameObjects.ToArray())
            {
                if (!go._destroyed && go.transform.parent is null)
                {
                    EngineLoop.DestroyNow(go);
                }
            }
            EngineLoop.AllGameObjects.RemoveAll(go => go._destroyed);
            EngineLoop.AllComponents.RemoveAll(component => component._destroyed);
            CurrentSceneName = name;
            try
            {
                _builders[name]();
            }
            catch (Exception exception)
            {
                EngineLoop.ReportException(exception);
            }
        }

        internal static void ResetState()
        {
            _builders.Clear();
            _pendingScene = null;
            CurrentSceneName = null;
        }
    }
}
