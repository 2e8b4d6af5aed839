/*
 * Shows every entry of a pack action as an ItemPackBonusRenderer child of a grid. Each child gets
 * the type, id and amount found at the same index of the action's parallel lists. Clicks on the
 * children open hints: a crew entry opens a crew card built from default crew data, and a chest
 * item opens a text hint.
 */
using Tanks;
using UnityEngine;

public class ItemsPackRenderer : BaseOfferRenderer
{
    public ItemPackBonusRenderer itemPrefab;
    public UIGrid grid;
    public HangarCrew crewHintRenderer;
    public ChestBonusesRenderer chestHintRenderer;

    public override void SetData(UserAction action)
    {
        for (int i = 0; i < action.itemTypes.Count; i++)
        {
            var item = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
            NGUIToolsExt.BringForwardInParent(grid.gameObject, item);
            item.GetComponent<ItemPackBonusRenderer>().SetData(action.itemTypes[i], action.itemIds[i],
                action.amounts[i], OnItemClick);
        }
        // Layout runs once, after all children have been added.
        grid.Reposition();
    }

    private void OnItemClick(GameObject spawnPoint, ItemType type, int itemId)
    {
        switch (type)
        {
            case ItemType.Crew:
                var defaultCrewByID = Query.instance.GetDefaultCrewByID(itemId);
                // A temporary UserCrew is built from the default crew's id, name, side and skills,
                // with fixed values elsewhere; it is used only to fill the hint card.
                var hangarCrew = new UserCrew(defaultCrewByID.id, -1, defaultCrewByID.id, 1, 0, 1,
                    defaultCrewByID.name, (int)defaultCrewByID.side, defaultCrewByID.eliteSkillId,
                    defaultCrewByID.skillId1, defaultCrewByID.skillId2, defaultCrewByID.skillId3,
                    defaultCrewByID.skillId4, defaultCrewByID.skillId5, 1, 0, 0, 0, 0, 1);
                var hint = CustomHintMenu.Show(spawnPoint, crewHintRenderer.gameObject);
                hint.GetRenderer().GetComponent<HangarCrew>().SetCrew(hangarCrew, false, false);
                // The card's collider is turned off so the hint's crew card takes no clicks.
                hint.GetRenderer().collider.enabled = false;
                break;
            case ItemType.Item:
                ItemParameters itemParameters;
                ItemService.Instance.GetItemParametersByItemId(itemId, out itemParameters);
                if (itemParameters != null)
                {
                    switch (itemParameters.type)
                    {
                        // Only chest items get a hint. Other item types, and entry types other
                        // than Crew and Item, do nothing.
                        case UserItem.Type.Chest:
                        {
                            HintMenu.Show(spawnPoint, Localization.Get("itemsMenu.labelBonusDescription"), Localization.Get("item.descr." + itemParameters.itemConfig.name));
                            break;
                        }
                    }
                }
                break;
        }
    }
}
