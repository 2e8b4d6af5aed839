// Stand-in for the Unity engine: the namespace UnityEngine.Events (a file of the game names it in a using line).
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
