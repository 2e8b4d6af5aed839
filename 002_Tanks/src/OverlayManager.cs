/*
 * Size and placement of the health bars shown over buildings: GameControl sets a width and height
 * factor and an offset once per scene, and the bars read them when they are placed.
 */
using UnityEngine;

public static class OverlayManager
{
    public static float widthModifier = 1f;
    public static float heightModifier = 1f;
    public static Vector3 offset = Vector3.zero;

    public static void SetModifier(float width, float height)
    {
        widthModifier = width;
        heightModifier = height;
    }

    public static void SetOffset(Vector3 posOffset)
    {
        offset = posOffset;
    }
}
