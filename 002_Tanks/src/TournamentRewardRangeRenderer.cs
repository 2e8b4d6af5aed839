/*
 * Draws one row of the rewards list: a place label, a highlight for the player's own row, a
 * background colour picked by row index, and a non-interactive item for each reward. One SetData
 * overload takes a place range with its rewards. The other takes a rewards list whose place is the
 * row index plus one.
 */
using System.Collections.Generic;
using UnityEngine;

public class TournamentRewardRangeRenderer : MonoBehaviour
{
    private static Color[] placeColors = new Color[]{
        new Color32(0,0,0,255),
        new Color32(221,178,75,255),
        new Color32(145,172,181,255),
        new Color32(111,114,69,255),
        new Color32(111,114,69,255),
        new Color32(111,114,69,255),
    };

    public UILabel placesLabel;
    public UISprite highlight;
    public UIGrid grid;
    public UISprite topBg;

    public GameObject itemPrefab;

    public void SetData(int index, DataHolder<int, int, List<global::Tanks.Bonus>> data, bool isSelected)
    {
        // The colour is picked at index + 1, so row 0 uses the second entry. With six entries,
        // only rows 0 to 4 have a colour.
        topBg.color = placeColors[index + 1];
        // Equal bounds such as 3 and 3 use the single-place text; a range such as 4 to 10 uses the
        // two-place text.
        placesLabel.text = string.Format(Localization.Get(data.Value1 != data.Value2 ? "tournamentMenu.doublePlace" : "tournamentMenu.singlePlace"), data.Value1, data.Value2);
        highlight.gameObject.SetActive(isSelected);

        GameObject rewardObject;
        foreach (global::Tanks.Bonus reward in data.Value3)
        {
            rewardObject = NGUITools.AddChild(grid.gameObject, itemPrefab);
            rewardObject.GetComponent<ItemRenderer>().SetData(reward.type, reward.item, reward.num);
            rewardObject.GetComponent<ItemRenderer>().SetSelectable(false);
            rewardObject.GetComponent<ItemRenderer>().SetEnabled (false);
        }
        grid.Reposition();
    }

    public void SetData(int index, List<global::Tanks.Bonus> data, bool isSelected)
    {
        topBg.color = placeColors[index + 1];
        placesLabel.text = string.Format(Localization.Get("tournamentMenu.singlePlace"), index + 1);
        highlight.gameObject.SetActive(isSelected);

        GameObject rewardObject;
        foreach (global::Tanks.Bonus reward in data)
        {
            rewardObject = NGUITools.AddChild(grid.gameObject, itemPrefab);
            rewardObject.GetComponent<ItemRenderer>().SetData(reward.type, reward.item, reward.num);
            rewardObject.GetComponent<ItemRenderer>().SetSelectable(false);
            rewardObject.GetComponent<ItemRenderer>().SetEnabled (false);
        }
        grid.Reposition();
    }

    private static Color32 GetColor(int place)
    {
        // Places past the end of the table fall back to the first colour.
        if (place >= placeColors.Length)
            return placeColors[0];
        return placeColors[place];
    }
}
