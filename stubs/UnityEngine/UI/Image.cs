// Stand-in for the Unity engine's UI (UnityEngine.UI): Image keeps the sprite the code sets and draws nothing.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}
