// Stand-in for the Unity engine: the hooks the player's stand-in uses beside the frame loop: an event raised
// when a component is added to an object (before it wakes), a question asked when a component is missing,
// and the number of WWW requests still running.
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

        /// <summary>Asked when GetComponent or GetComponentInChildren finds no component of the type on an object:
        /// the player may answer with the component its prefab would hold (added to the object), or null.</summary>
        public static Func<GameObject, Type, Component> ComponentMissing;

        Component RaiseComponentMissing(Type type)
        {
            return ComponentMissing == null ? null : ComponentMissing(this, type);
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
