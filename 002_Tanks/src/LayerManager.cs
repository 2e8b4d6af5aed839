/*
 * The physics layers of a battle scene, looked up by name once and kept until a new scene is loaded
 * (clearStart). Units of side A live on CreepA, side B on CreepB; build platforms and buildings have
 * layers of their own. The scene keeps one on its game control object; the lookups are static.
 */
using UnityEngine;

public class LayerManager : MonoBehaviour
{
    private static int layerCreepA = -1;
    private static int layerCreepB = -1;
    private static int layerPlatform = -1;
    private static int layerBuilding = -1;

    public static void clearStart()
    {
        layerCreepA = -1;
        layerCreepB = -1;
        layerPlatform = -1;
        layerBuilding = -1;
    }

    public static int LayerCreepA()
    {
        return Get(ref layerCreepA, "CreepA");
    }

    public static int LayerCreepB()
    {
        return Get(ref layerCreepB, "CreepB");
    }

    public static int LayerPlatform()
    {
        return Get(ref layerPlatform, "Platform");
    }

    public static int LayerBuilding()
    {
        return Get(ref layerBuilding, "Building");
    }

    private static int Get(ref int cached, string layerName)
    {
        if (cached < 0)
        {
            cached = Mathf.Max(0, LayerMask.NameToLayer(layerName));
        }
        return cached;
    }
}
