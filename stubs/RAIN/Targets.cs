// Stand-in for RAIN (RAIN.Navigation.Targets): a navigation target (a point units are sent to) kept on a
// map object.
using UnityEngine;

namespace RAIN.Navigation.Targets
{
    public class NavigationTarget
    {
        // The object the target is mounted on.
        public Transform MountPoint { get; set; }

        public Vector3 Position { get; set; }

        // The colour the target is shown in.
        public Color TargetColor { get; set; }
    }

    public class NavigationTargetRig : MonoBehaviour
    {
        private readonly NavigationTarget target = new NavigationTarget();

        public NavigationTarget Target
        {
            get { return target; }
        }

        // Stores the rig's state with the scene; nothing to store outside the editor.
        public void Serialize()
        {
        }
    }
}
