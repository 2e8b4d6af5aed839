// Stand-in for the Unity engine: GameObject and Transform.
namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        public Transform transform { get; }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }
    }

    public class Transform : Component
    {
    }
}
