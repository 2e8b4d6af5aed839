/*
 * Transform helpers the battle calls in extension form: GetWorldScale is the scale an object has in the
 * world, its own scale times its parents' (BuildManager sizes a platform's grid by it).
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Vector3 GetWorldScale(this Transform transform)
    {
        return transform.lossyScale;
    }
}
