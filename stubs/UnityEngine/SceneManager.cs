// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene loading requests, carried out by the
// host at the end of the frame. Not Unity's code: written from the callers and Unity's public API docs.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string pendingScene;

        // Set by the host: builds the named scene (called after the old scene's objects are destroyed).
        public static Action<string> sceneLoader;

        public static void LoadScene(string sceneName)
        {
            pendingScene = sceneName;
        }
    }
}
