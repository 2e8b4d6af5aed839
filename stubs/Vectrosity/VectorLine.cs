// Stand-in for Vectrosity (Vectrosity): a line through a fixed number of points and the object that would
// show it (colour, width and joins are not kept: nothing is drawn). It keeps its points (MakeSpline
// fills them with a curve through given points); drawing renders nothing.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous
    }

    public enum Joins
    {
        Weld
    }

    public class VectorLine
    {
        // The line's points; the array given to the constructor is kept and written to.
        public Vector3[] points { get; private set; }

        // The object that stands for the line in the scene.
        public GameObject vectorObject { get; private set; }

        public Material material { get; set; }

        public bool active { get; set; } = true;

        public float textureScale { get; set; }

        public int layer
        {
            get { return vectorObject.layer; }
            set { vectorObject.layer = value; }
        }

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType)
            : this(name, points, color, material, width, lineType, Joins.Weld)
        {
        }

        public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins)
        {
            this.points = points;
            this.material = material;
            vectorObject = new GameObject(name);
        }

        public void Draw()
        {
        }

        public void Draw3D()
        {
        }

        public void ZeroPoints()
        {
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = Vector3.zero;
            }
        }

        // Fills the line's points with a Catmull-Rom curve that passes through splinePoints in order.
        public void MakeSpline(Vector3[] splinePoints)
        {
            int n = points.Length;
            if (n == 0 || splinePoints == null || splinePoints.Length == 0)
            {
                return;
            }
            int last = splinePoints.Length - 1;
            if (last == 0 || n == 1)
            {
                for (int i = 0; i < n; i++)
                {
                    points[i] = splinePoints[0];
                }
                return;
            }
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / (n - 1) * last;
                int seg = Mathf.Min((int)t, last - 1);
                float u = t - seg;
                Vector3 p0 = splinePoints[Mathf.Max(seg - 1, 0)];
                Vector3 p1 = splinePoints[seg];
                Vector3 p2 = splinePoints[seg + 1];
                Vector3 p3 = splinePoints[Mathf.Min(seg + 2, last)];
                float u2 = u * u;
                float u3 = u2 * u;
                points[i] = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
            }
        }
    }
}
