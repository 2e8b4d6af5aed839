/*
 * Shows one participant's name, level and a grid with one row per tank. SetData adds tank rows
 * without removing earlier ones, then lays out the grid once.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreBattlePlayerContainer : MonoBehaviour
{
    public GameObject preBattleTankRenderer;
    public UIGrid uiGrid;
    public UILabel labelLevel;
    public UILabel labelName;

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void SetData(string playerName, int playerLevel, List<DataHolder<Tanks.DefaultUnit, int>> unitsData, bool allowShowHealth)
    {
        labelName.text = playerName;
        // Concatenating with an empty string turns the level number into label text.
        labelLevel.text = string.Empty + playerLevel;
        foreach (DataHolder<Tanks.DefaultUnit, int> data in unitsData)
        {
            GameObject newBar = NGUITools.AddChild(uiGrid.gameObject, preBattleTankRenderer);
            newBar.GetComponent<PreBattleTankRenderer>().SetData(data.Value1, allowShowHealth, data.Value2);
        }
        uiGrid.Reposition();
    }
}
