// Stand-in for Unity's SceneManager: a build list of scene builders that the host registers (stand-in
// only: AddToBuildList, sceneLoaded, LoadNow). LoadScene swaps scenes at the end of the frame: the
// current scene's objects are destroyed, the builder makes the new ones, then they wake up.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> buildList = new List<(string, Action)>();
        static Scene active = new Scene { buildIndex = -1, name = "" };
        static int pending = -1;
        internal static int activeHandle;

        /// <summary>Stand-in only: called with each scene once it is built and awake.</summary>
        public static event Action<Scene> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int sceneBuildIndex) { pending = sceneBuildIndex; }

        /// <summary>Stand-in only: appends a scene to the build list; its builder makes its objects.</summary>
        public static int AddToBuildList(string name, Action build)
        {
            buildList.Add((name, build));
            return buildList.Count - 1;
        }

        /// <summary>Stand-in only: swaps to a scene at once, between frames.</summary>
        public static void LoadNow(int sceneBuildIndex)
        {
            pending = sceneBuildIndex;
            ProcessPendingLoad();
        }

        internal static void ProcessPendingLoad()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            foreach (GameObject go in Engine.gameObjects.ToArray())
                if (go.sceneHandle == activeHandle) Engine.DestroyNow(go);
            active = new Scene { buildIndex = index, name = buildList[index].name };
            activeHandle++;
            Engine.building = true;
            try { buildList[index].build(); }
            finally { Engine.building = false; }
            Engine.AwakeScene(activeHandle);
            sceneLoaded?.Invoke(active);
        }

        internal static void Reset()
        {
            buildList.Clear();
            active = new Scene { buildIndex = -1, name = "" };
            pending = -1;
            activeHandle++;
        }
    }
}
