// Stand-in for A* Pathfinding (Pathfinding): a found path, the Seeker that finds paths and the callback
// it answers with. With no navigation graph to search, a path runs straight from its start to its end.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        // The points of the path in world space, from the start to the end.
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public class Seeker : MonoBehaviour
    {
        // Finds a path from start to end and hands it to the callback.
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            Path p = new Path();
            p.vectorPath.Add(start);
            p.vectorPath.Add(end);
            if (callback != null)
            {
                callback(p);
            }
            return p;
        }
    }
}
