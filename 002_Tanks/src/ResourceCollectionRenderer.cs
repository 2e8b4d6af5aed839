/*
 * Spawns a "+amount" resource popup as a child of the given object, placed at that object's world
 * position and brought in front of its siblings, with the icon picked from the building bonus
 * type. Show loads the prefab from Resources on every call.
 */
using UnityEngine;

public class ResourceCollectionRenderer : UIMenu
{
    public UISprite resourceIcon;
    public UILabel amountLabel;

    public static ResourceCollectionRenderer Show(GameObject hintSpawnPoint, int amount, BuildingHelper.BuildingBonus resource)
    {
        GameObject prefab = Resources.Load("GUI/popups/buildings/ResourceCollectionRenderer") as GameObject;
        GameObject hint = NGUITools.AddChild(hintSpawnPoint.gameObject, prefab);

        hint.transform.position = hintSpawnPoint.transform.position;
        NGUIToolsExt.BringForwardInParent(hintSpawnPoint.gameObject, hint);

        ResourceCollectionRenderer hr = hint.GetComponent<ResourceCollectionRenderer>();
        hr.SetData(amount, resource);
        return hr;
    }

    private void SetData(int amount, BuildingHelper.BuildingBonus resource)
    {
        resourceIcon.spriteName = BuildingHelper.GetResourceImageByBonusType(resource);
        // E.g. amount 25 shows "+25".
        amountLabel.text = "+" + amount;
    }
}
