/*
 * Static logging wrapper: errors and warnings go to Unity's console, while plain messages and all
 * editor-only variants are discarded.
 */
using UnityEngine;

public class Dbg : MonoBehaviour
{
    public static void Log(string message)
    {
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    public static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void LogEditor(string message)
    {
    }

    public static void LogErrorEditor(string message)
    {
    }

    public static void LogWarningEditor(string message)
    {
    }
}
