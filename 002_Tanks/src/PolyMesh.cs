/*
 * A flat filled shape given by its outline (keyPoints, in local space). Where isCurve is set for a
 * point, the edge from it to the next point bends towards that point's curvePoints entry (a
 * quadratic curve). BuildMesh triangulates the outline and puts the result into the MeshFilter.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class PolyMesh : MonoBehaviour
{
    public List<Vector3> keyPoints = new List<Vector3>();
    public List<Vector3> curvePoints = new List<Vector3>();
    public List<bool> isCurve = new List<bool>();
    /// <summary>
    /// Each curved edge gets curveSegments - 1 points between its ends; with 8, t runs 0.125, 0.25
    /// … 0.875, giving 7 points. At 1 or below none are added and the edge stays straight.
    /// </summary>
    public int curveSegments = 8;
    public PolygonCollider2D polygonCollider2D;

    void Awake()
    {
        if (polygonCollider2D == null)
        {
            polygonCollider2D = GetComponent<PolygonCollider2D>();
        }
    }

    public void BuildMesh()
    {
        List<Vector3> outline = GetOutline();
        // Fewer than three points cannot make a triangle, so the MeshFilter keeps whatever mesh it
        // had.
        if (outline.Count < 3)
        {
            return;
        }
        Mesh mesh = new Mesh();
        mesh.vertices = outline.ToArray();
        mesh.triangles = Triangulate(outline);
        Vector2[] uv = new Vector2[outline.Count];
        for (int i = 0; i < outline.Count; i++)
        {
            // UVs are the local X and Y, so one texture unit spans one local unit of the shape.
            uv[i] = new Vector2(outline[i].x, outline[i].y);
        }
        mesh.uv = uv;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        GetComponent<MeshFilter>().mesh = mesh;
    }

    private List<Vector3> GetOutline()
    {
        List<Vector3> outline = new List<Vector3>();
        if (keyPoints == null)
        {
            return outline;
        }
        for (int i = 0; i < keyPoints.Count; i++)
        {
            Vector3 from = keyPoints[i];
            // The modulo closes the outline, so the last point's edge runs back to the first
            // point.
            Vector3 to = keyPoints[(i + 1) % keyPoints.Count];
            outline.Add(from);
            // A point's edge curves only when both isCurve and curvePoints have an entry at its
            // index; shorter lists leave the later edges straight.
            bool curved = isCurve != null && i < isCurve.Count && isCurve[i] && curvePoints != null && i < curvePoints.Count;
            if (curved)
            {
                Vector3 control = curvePoints[i];
                for (int s = 1; s < curveSegments; s++)
                {
                    float t = (float)s / curveSegments;
                    float u = 1f - t;
                    // The edge's end is not added here, because it is added as the next point's
                    // start. At t = 0.5 the point is from·0.25 + control·0.5 + to·0.25.
                    outline.Add(from * (u * u) + control * (2f * u * t) + to * (t * t));
                }
            }
        }
        return outline;
    }

    // Ear clipping in the XY plane; the outline may run either way round.
    private static int[] Triangulate(List<Vector3> points)
    {
        List<int> result = new List<int>();
        List<int> indices = new List<int>();
        float area = 0f;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 a = points[i];
            Vector3 b = points[(i + 1) % points.Count];
            // This sums twice the signed area (shoelace formula). A negative sum means the outline
            // runs clockwise, and reversing it lets IsEar treat a positive turn as convex.
            area += a.x * b.y - b.x * a.y;
            indices.Add(i);
        }
        if (area < 0f)
        {
            indices.Reverse();
        }
        // This caps the loop at n² passes.
        int guard = indices.Count * indices.Count;
        while (indices.Count > 3 && guard-- > 0)
        {
            bool clipped = false;
            for (int i = 0; i < indices.Count; i++)
            {
                int prev = indices[(i + indices.Count - 1) % indices.Count];
                int cur = indices[i];
                int next = indices[(i + 1) % indices.Count];
                if (!IsEar(points, indices, prev, cur, next))
                {
                    continue;
                }
                result.Add(prev);
                result.Add(cur);
                result.Add(next);
                indices.RemoveAt(i);
                clipped = true;
                break;
            }
            // When no ear is found, clipping stops and only the first three remaining indices form
            // the last triangle.
            if (!clipped)
            {
                break;
            }
        }
        if (indices.Count >= 3)
        {
            result.Add(indices[0]);
            result.Add(indices[1]);
            result.Add(indices[2]);
        }
        return result.ToArray();
    }

    private static bool IsEar(List<Vector3> points, List<int> indices, int prev, int cur, int next)
    {
        Vector3 a = points[prev];
        Vector3 b = points[cur];
        Vector3 c = points[next];
        // A reflex corner or three points in a line cannot be an ear.
        if (Cross(a, b, c) <= 0f)
        {
            return false;
        }
        foreach (int i in indices)
        {
            if (i == prev || i == cur || i == next)
            {
                continue;
            }
            Vector3 p = points[i];
            // A point inside the candidate triangle or on its edge blocks it, and so does a point
            // at the same position as a corner.
            if (Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f)
            {
                return false;
            }
        }
        return true;
    }

    private static float Cross(Vector3 a, Vector3 b, Vector3 c)
    {
        // This is the z part of (b − a) × (c − a): positive when c lies to the left of a→b, zero
        // when the three points are in a line.
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }
}
