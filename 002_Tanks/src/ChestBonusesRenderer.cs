/*
 * Fills a UI grid with one item renderer per bonus, each made from the prefab and brought forward
 * in draw order, then lays the grid out once after the loop.
 */
using Tanks;
using UnityEngine;

public class ChestBonusesRenderer : MonoBehaviour
{
    public UIGrid grid;
    public GameObject itemPrefab;

    public void SetData(Bonus[] bonuses)
    {
        foreach (var bonus in bonuses)
        {
            var goItem = NGUITools.AddChild(grid.gameObject, itemPrefab);
            var itemRenderer = goItem.GetComponent<ItemRenderer>();
            itemRenderer.SetData(bonus.type, bonus.item, bonus.num, null);
            NGUIToolsExt.BringForwardInParent(grid.gameObject, itemRenderer.gameObject);
        }
        grid.Reposition();
    }

}
