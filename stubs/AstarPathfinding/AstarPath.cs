// Stand-in for A* Pathfinding (AstarPath, in the global namespace as the callers use it): the scene's
// pathfinding component. With no navigation graph rebuilt here, the field is open: the nearest node to a
// point is the point itself, walkable, and graph updates and scans change nothing.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    // The scene's pathfinding component, set when it wakes.
    public static AstarPath active;

    public AstarData astarData = new AstarData();

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    public void Scan()
    {
    }

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        NNInfo info = new NNInfo();
        info.node = new GraphNode((Int3)position, true);
        return info;
    }

    public void UpdateGraphs(Bounds bounds)
    {
        UpdateGraphs(new GraphUpdateObject(bounds));
    }

    public void UpdateGraphs(GraphUpdateObject ob)
    {
    }
}
