// A plain stand-in for the parts of Unity's scene manager and of its two packages, UnityEngine.UI and
// TextMeshPro, that the game's scripts use: not Unity itself.
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Host.Load(sceneName);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text { get; set; }
    }
}
