/*
 * Creates a titled text hint under a given spawn point, sized to a caller-chosen width and scale.
 * Show loads the prefab from Resources, stores the close callback and widths, and passes SetData
 * to Init. When seconds is given, a coroutine closes the hint after that delay. Closing by button
 * or by timer runs onClose first, then Close.
 */
using System;
using System.Collections;
using UnityEngine;

public class HintMenu : UIMenu
{
    public UIWidget background;
    public UILabel labelTitle;
    public UILabel labelText;

    private Action onClose;

    public static HintMenu Show(GameObject hintSpawnPoint, string title, string text, Action onClose = null, float? seconds = null, int width = 540, float scale = 1.0f)
    {
        object prefab = Resources.Load("GUI/popups/hint/HintMenu");
        GameObject go = NGUITools.AddChild(hintSpawnPoint.gameObject, (GameObject)prefab);
        go.transform.position = hintSpawnPoint.transform.position;
        HintMenu instance = go.GetComponent<HintMenu>();
        instance.onClose = onClose;

        instance.background.width = width;
        // Labels are 20 narrower than the background, so the default 540 gives 520-wide labels.
        instance.labelTitle.width = width - 20;
        instance.labelText.width = width - 20;

        instance.Init(delegate
        {
            instance.SetData(title, text, seconds);
        });

        // Scale is applied uniformly on all three axes.
        instance.gameObject.transform.localScale = new Vector3(scale, scale, scale);

        return instance;
    }

    private void SetData(string title, string text, float? seconds = null)
    {
        labelTitle.text = title;
        labelText.text = text;

        if (seconds != null)
        {
            StartCoroutine(Process(seconds));
        }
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
