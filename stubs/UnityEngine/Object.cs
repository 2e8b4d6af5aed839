// Stand-in for the Unity engine (UnityEngine.Object): the base of everything the engine holds.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }
}
