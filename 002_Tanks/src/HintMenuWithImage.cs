/*
 * Builds a hint popup with a title, text and an optional caller-supplied object placed in
 * spawnPoint. Show sets widths and passes SetData to Init. SetData fills the labels, grows the
 * background for long text and reparents the renderer. With a delay given, it starts a coroutine
 * that runs onClose and then closes, as the close button does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HintMenuWithImage : UIMenu
{
    /// <summary>
    /// Text taller than this makes SetData grow the background to the text height plus
    /// TextBottomPadding.
    /// </summary>
    private const int TextMinHeight = 50;
    private const int TextBottomPadding = 35;

    public GameObject spawnPoint;
    public UIWidget background;
    public UILabel labelTitle;
    public UILabel labelText;

    private Action onClose;

    public static HintMenuWithImage Show(GameObject hintSpawnPoint, string title, string text, Action onClose = null, float? seconds = null, int width = 340, GameObject renderer = null)
    {
        object prefab = Resources.Load("GUI/popups/hint/HintMenuWithImage");
        GameObject go = NGUITools.AddChild(hintSpawnPoint.gameObject, (GameObject)prefab);
        go.transform.position = hintSpawnPoint.transform.position;
        HintMenuWithImage instance = go.GetComponent<HintMenuWithImage>();
        instance.onClose = onClose;

        instance.background.width = width;
        // Text is 100 narrower than the background, so the default 340 yields 240.
        instance.labelText.width = width - 100;

        instance.Init(delegate
        {
            instance.SetData(title, text, seconds, renderer);
        });

        return instance;
    }

    private void SetData(string title, string text, float? seconds = null, GameObject renderer = null)
    {
        labelTitle.text = title;
        labelText.text = text;
        // For example, text 80 high gives a background 115 high. Text of 50 or less leaves the
        // prefab's height.
        if (labelText.height > TextMinHeight)
        {
            background.height = labelText.height + TextBottomPadding;
        }

        if (renderer != null)
        {
            InsertRenderer(renderer);
        }

        if (seconds != null)
        {
            StartCoroutine(Process(seconds));
        }
    }

    public void InsertRenderer(GameObject itemBonus)
    {
        // The object is moved, not copied: it is reparented into spawnPoint, given its layer, and
        // reset to zero local position and unit scale.
        itemBonus.transform.parent = spawnPoint.transform;
        itemBonus.layer = spawnPoint.layer;
        itemBonus.transform.localPosition = Vector3.zero;
        itemBonus.transform.localScale = Vector3.one;
        spawnPoint.BringForwardInParent(itemBonus);
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose");
        if (onClose != null)
        {
            onClose();
        }
        Close();
    }

    IEnumerator Process(float? seconds)
    {
        yield return new WaitForSeconds((float)seconds);
        if (onClose != null)
        {
            onClose();
        }
        Close();
    }
}
