// Stand-in for RAIN (RAIN.Navigation.Waypoints): a route of waypoints kept on a map object.
using System.Collections.Generic;
using UnityEngine;

namespace RAIN.Navigation.Waypoints
{
    public class Waypoint
    {
        public Vector3 position;

        internal Waypoint(Vector3 position)
        {
            this.position = position;
        }
    }

    public class WaypointSet
    {
        public enum WaypointSetType
        {
            List
        }

        public WaypointSetType SetType { get; set; }

        public List<Waypoint> Waypoints { get; private set; }

        public WaypointSet()
        {
            Waypoints = new List<Waypoint>();
        }

        // Adds a waypoint at the end of the route and answers its index.
        public int AddWaypointAtLocation(Vector3 position)
        {
            Waypoints.Add(new Waypoint(position));
            return Waypoints.Count - 1;
        }

        // The index of the waypoint nearest to the position, -1 when the route is empty.
        public int GetClosestWaypointIndex(Vector3 position)
        {
            int closest = -1;
            float best = float.MaxValue;
            for (int i = 0; i < Waypoints.Count; i++)
            {
                float d = (Waypoints[i].position - position).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    closest = i;
                }
            }
            return closest;
        }
    }

    // The component that holds a route on a map object.
    public class WaypointRig : MonoBehaviour
    {
        private readonly WaypointSet waypointSet = new WaypointSet();

        public WaypointSet WaypointSet
        {
            get { return waypointSet; }
        }

        // Stores the rig's state with the scene; nothing to store outside the editor.
        public void Serialize()
        {
        }
    }
}
