// Stand-in for the Unity engine: the hooks the player's stand-in uses beside the frame loop: an event raised
// when a component is added to an object (before it wakes), and the number of WWW requests still running.
using System;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        /// <summary>Raised by AddComponent after the component is attached, before its Awake.</summary>
        public static event Action<Component> ComponentAdded;

        static void RaiseComponentAdded(Component c)
        {
            if (ComponentAdded != null)
                ComponentAdded(c);
        }
    }

    public partial class WWW
    {
        static int pending;

        /// <summary>WWW requests not finished yet.</summary>
        public static int PendingCount
        {
            get { return pending; }
        }
    }
}
