// Stand-in for A* Pathfinding (Pathfinding): graph data, nodes, node queries and graph updates.
using UnityEngine;

namespace Pathfinding
{
    // The graphs of a scene, kept as the bytes they were loaded from.
    public class AstarData
    {
        private byte[] data;

        public void DeserializeGraphs(byte[] bytes)
        {
            data = bytes;
        }
    }

    // A position in the graphs' integer space: a thousandth of a world unit.
    public struct Int3
    {
        private const int Precision = 1000;

        public int x;
        public int y;
        public int z;

        internal Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3(Mathf.RoundToInt(v.x * Precision), Mathf.RoundToInt(v.y * Precision), Mathf.RoundToInt(v.z * Precision));
        }

        public static explicit operator Vector3(Int3 i)
        {
            return new Vector3(i.x / (float)Precision, i.y / (float)Precision, i.z / (float)Precision);
        }
    }

    public class GraphNode
    {
        public Int3 position;

        internal GraphNode(Int3 position, bool walkable)
        {
            this.position = position;
            Walkable = walkable;
        }

        public bool Walkable { get; private set; }
    }

    // What a node query accepts.
    public class NNConstraint
    {
        public bool walkable;
    }

    // The answer to a node query.
    public struct NNInfo
    {
        public GraphNode node;
    }

    // A region of the graphs to update.
    public class GraphUpdateObject
    {
        public Bounds bounds;

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }
    }

    public static class AstarMath
    {
        public static float Clamp01(float a)
        {
            if (a < 0f)
            {
                return 0f;
            }
            return a > 1f ? 1f : a;
        }

        // Where the point closest to p lies on the line through lineStart and lineEnd, as a factor of the
        // segment (0 at lineStart, 1 at lineEnd; outside 0..1 beyond the segment).
        public static float NearestPointFactor(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 dir = lineEnd - lineStart;
            float sqr = Vector3.Dot(dir, dir);
            if (sqr <= 0f)
            {
                return 0f;
            }
            return Vector3.Dot(point - lineStart, dir) / sqr;
        }
    }

    // Marks an object whose references the pathfinding system may look up.
    public class UnityReferenceHelper : MonoBehaviour
    {
    }
}
