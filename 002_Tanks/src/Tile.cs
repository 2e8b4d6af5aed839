/*
 * Builds a flat, upward-facing grid mesh of size_x by size_z square cells, each tileSize wide, and
 * assigns it to both the MeshFilter and the MeshCollider. Start does this only in the editor, not
 * during play.
 */
using UnityEngine;


[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshCollider))]
[ExecuteInEditMode]
public class Tile : MonoBehaviour {

  public int size_x = 3;
  public int size_z = 3;
  public float tileSize = 2;

  void Start() {
    if (!Application.isPlaying) {
      BuildMesh();
    }
  }

  public void BuildMesh() {
    int numFaces = size_x * size_z;
    int numTris = numFaces * 2;
    // Example: a 3 by 3 grid has 9 cells, 18 triangles, 54 indices and 16 vertices, each vertex
    // shifted half a tile in x and z.
    int numVertices = (size_x + 1) * (size_z + 1);

    Vector3[] vertices = new Vector3[numVertices];
    Vector3[] normals = new Vector3[numVertices];
    Vector2[] uv = new Vector2[numVertices];

    int[] triangles = new int[numTris * 3];

    int x, z;
    for (z = 0; z < size_z + 1; z++) {
      for (x = 0; x < size_x + 1; x++) {
        vertices[z * (size_x + 1) + x] = new Vector3(x * tileSize + tileSize / 2, 0, z * tileSize + tileSize / 2);
        normals[z * (size_x + 1) + x] = Vector3.up;
        uv[z * (size_x + 1) + x] = new Vector2((float)x / size_x, (float)z / size_z);
      }
    }

    for (z = 0; z < size_z; z++) {
      for (x = 0; x < size_x; x++) {
        int tris = z * size_x + x;
        int triOffset = tris * 6;
        // Each cell is split along its diagonal: for size_x 3, cell (0,0) uses vertices 0,4,5 and
        // 0,5,1, wound clockwise as seen from above so the faces point up.
        triangles[triOffset + 0] = z * (size_x + 1) + x + 0;
        triangles[triOffset + 1] = z * (size_x + 1) + x + 0 + size_x + 1;
        triangles[triOffset + 2] = z * (size_x + 1) + x + 0 + size_x + 2;

        triangles[triOffset + 3] = z * (size_x + 1) + x + 0;
        triangles[triOffset + 4] = z * (size_x + 1) + x + 0 + size_x + 2;
        triangles[triOffset + 5] = z * (size_x + 1) + x + 0 + 1;
      }
    }

    Mesh mesh = new Mesh();
    mesh.vertices = vertices;
    mesh.triangles = triangles;
    mesh.normals = normals;
    mesh.uv = uv;

    MeshFilter meshFilter = GetComponent<MeshFilter>();
    MeshRenderer renderer = GetComponent<MeshRenderer>();
    MeshCollider meshCollider = GetComponent<MeshCollider>();

    meshFilter.mesh = mesh;
    meshCollider.sharedMesh = mesh;
  }
}
