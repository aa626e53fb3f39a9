// Stand-in for the Unity engine (not the real engine): scene loading (SceneManager, Scene, AsyncOperation).
namespace UnityEngine
{
    public class AsyncOperation
    {
        internal string scene;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        // At the end of the current frame, or at once when called outside a frame.
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);

        // Progress reaches 0.9 over two frames; the scene loads at the end of a frame once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.pendingAsync = new AsyncOperation { scene = sceneName };
    }
}
