/*
 * Shows one hint popup that wraps a caller-supplied prefab, with the background fitted around it.
 * Show closes the hint held in the static instance, attaches the popup prefab under the spawn
 * point and passes SetData to Init. SetData instantiates the renderer into spawnPoint and resizes
 * the background. When a delay is given, it also starts a coroutine that closes the hint.
 */
using System.Collections;
using UnityEngine;

public class CustomHintMenu : UIMenu
{
    /// <summary>
    /// Margin added on each side of the content when Resize fits the background.
    /// </summary>
    private const int padding = 12;

    public GameObject spawnPoint;
    public UIWidget background;

    private GameObject content;
    private static CustomHintMenu instance;

    public static CustomHintMenu Show(GameObject hintSpawnPoint, GameObject renderer = null, float? seconds = null)
    {
        // Only one hint is kept, so any earlier one is closed before the new one is created.
        if (instance != null)
        {
            instance.Close();
        }

        object prefab = Resources.Load("GUI/popups/hint/CustomHintMenu");
        GameObject go = NGUITools.AddChild(hintSpawnPoint.gameObject, (GameObject)prefab);
        go.transform.position = hintSpawnPoint.transform.position;
        instance = go.GetComponent<CustomHintMenu>();

        instance.Init(delegate
        {
            instance.SetData(seconds, renderer);
        });

        return instance;
    }

    private void SetData(float? seconds = null, GameObject renderer = null)
    {
        content = NGUITools.AddChild(spawnPoint, renderer);
        background.gameObject.BringForwardInParent(content);

        Resize();

        if (seconds != null)
        {
            StartCoroutine(Process((float)seconds));
        }
    }

    IEnumerator Process(float? seconds)
    {
        yield return new WaitForSeconds((float)seconds);
        if (instance != null)
        {
            instance.Close();
        }
    }

    public GameObject GetRenderer() {
        return content;
    }

    public void OnClick()
    {
        Close();
    }

    public void Resize()
    {
        UIWidget child = content.GetComponentInChildren<UIWidget>();
        if (child != null)
        {
            // For example, a 100x40 child widget gives a 124x64 background. If the content has no
            // widget, the background keeps its size.
            background.width = child.width + 2 * padding;
            background.height = child.height + 2 * padding;
        }
    }
}
