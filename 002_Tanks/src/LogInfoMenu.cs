/*
 * Popup listing a squad's units, one row per entry with its power and unit data. Show attaches it
 * under the given parent and passes SetData to Init, replacing a null list with an empty one.
 * SetData sizes the background, rebuilds the grid rows and can start a timed close. Both the close
 * button and the timer run onClose before Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class LogInfoMenu : UIMenu
{
    /// <summary>
    /// Background height per row: three units give 210, and an empty list gives 0.
    /// </summary>
    protected const int ItemHeightByPerLine = 70;

    public GameObject itemRendererPrefab;

    public UIWidget background;
    public UIGrid grid;

    protected Action onClose;

    public static LogInfoMenu Show(GameObject parent, List<DataHolder<int, DefaultUnit>> squadData, Action onClose = null, float? seconds = null)
    {
        object prefab = Resources.Load("GUI/popups/logs/LogInfoMenu");
        GameObject go = NGUITools.AddChild(parent, (GameObject)prefab);
        LogInfoMenu instance = go.GetComponent<LogInfoMenu>();
        instance.onClose = onClose;

        instance.Init(delegate
        {
            instance.SetData(squadData == null ? new List<DataHolder<int, DefaultUnit>>() : squadData, seconds);
        });

        return instance;
    }

    protected void SetData(List<DataHolder<int, DefaultUnit>> squadData, float? seconds)
    {
        background.height = ItemHeightByPerLine * squadData.Count;

        // Existing rows are cleared first so repeated SetData calls don't stack rows.
        UIUtility.ClearUIGridOrTable(grid.transform);

        foreach (var power in squadData)
        {
            var item = NGUITools.AddChild(grid.gameObject, itemRendererPrefab);
            item.GetComponent<LogInfoMenuItemRenderer>().SetData(power.Value1, power.Value2);
            grid.gameObject.BringForwardInParent(item);
        }
        // Reposition runs once, after all rows are added, to lay them out in the grid.
        grid.Reposition();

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
