// Stand-in for A* Pathfinding (Pathfinding.AIPath): the path-following settings a unit reads and the
// search it asks for. SearchPath asks the object's Seeker for a path from the object (SearchNewPath: from
// a given point) to the target and hands the path to the mover on the same object: its method
// CalcRoute(Path). The unit moves itself along the path.
using System.Reflection;
using UnityEngine;

namespace Pathfinding
{
    public class AIPath : MonoBehaviour
    {
        public Transform target;
        public bool canSearch = true;
        public bool canMove = true;
        public float forwardLook = 1f;
        public float pickNextWaypointDist = 2f;

        // How near the target counts as there.
        public float endReachedDistance = 0.2f;

        // The point and direction the unit steers to; the unit writes them.
        public Vector3 targetPoint;
        public Vector3 targetDirection;

        protected Seeker seeker;

        public void SearchPath()
        {
            SearchNewPath(transform.position);
        }

        public void SearchNewPath(Vector3 start)
        {
            if (target == null)
            {
                return;
            }
            if (seeker == null)
            {
                seeker = GetComponent<Seeker>();
                if (seeker == null)
                {
                    seeker = gameObject.AddComponent<Seeker>();
                }
            }
            seeker.StartPath(start, target.position, OnPathComplete);
        }

        protected virtual void OnPathComplete(Path p)
        {
            foreach (MonoBehaviour receiver in GetComponents<MonoBehaviour>())
            {
                if (receiver == null)
                {
                    continue;
                }
                MethodInfo m = receiver.GetType().GetMethod("CalcRoute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Path) }, null);
                if (m != null)
                {
                    m.Invoke(receiver, new object[] { p });
                }
            }
        }
    }
}
