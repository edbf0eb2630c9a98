// Stand-in for Unity's scene loading (UnityEngine.SceneManagement) over the scenes the host registered with Engine.
namespace UnityEngine
{
    /// <summary>Progress rises each frame; the scene is loaded when it reaches 0.9, then isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation { scene = sceneName };
            Engine.loading.Add(operation);
            return operation;
        }
    }
}
