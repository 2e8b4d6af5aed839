/*
 * Helpers for the build preview of a unit: its materials turned into a see-through additive look
 * tinted by whether it may be placed, and its colliders removed so that it does not collide.
 */
using UnityEngine;

public static class UnitUtility
{
    private const string AdditiveShader = "Particles/Additive";

    public static void SetMat2AdditiveRecursively(Transform t)
    {
        Renderer renderer = t.GetComponent<Renderer>();
        if (renderer != null)
        {
            Shader shader = Shader.Find(AdditiveShader);
            foreach (Material mat in renderer.materials)
            {
                mat.shader = shader;
            }
        }
        foreach (Transform child in t)
        {
            SetMat2AdditiveRecursively(child);
        }
    }

    public static void SetAdditiveMatColorRecursively(Transform t, Color color)
    {
        Renderer renderer = t.GetComponent<Renderer>();
        if (renderer != null)
        {
            foreach (Material mat in renderer.materials)
            {
                mat.SetColor("_TintColor", color);
            }
        }
        foreach (Transform child in t)
        {
            SetAdditiveMatColorRecursively(child, color);
        }
    }

    public static void DestroyColliderRecursively(Transform t)
    {
        foreach (Collider col in t.GetComponents<Collider>())
        {
            Object.Destroy(col);
        }
        foreach (Transform child in t)
        {
            DestroyColliderRecursively(child);
        }
    }
}
