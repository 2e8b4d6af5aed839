/*
 * Shows an offer that bundles a tank, a crew and a VIP subscription. SetData finds each entry's
 * position in the action's parallel itemTypes, itemIds and amounts lists, fills the crew sprite
 * and the VIP text, and shows the tank in the scene's ModelPreview. Refresh shows the stored tank
 * id again.
 */
using Tanks;
using UnityEngine;

public class EliteReinforcementPackRenderer : BaseOfferRenderer
{
    private ModelPreview modelPreview;
    public UITexture previewTexture;
    public UISprite crewImage;
    public UILabel vipText;

    private int tankId;

    public override void SetData(UserAction action)
    {
        // The action needs Tank, Crew and VIPSubscription entries, because a missing type gives
        // index -1 and the lookups below then throw.
        int tankIndex = action.itemTypes.FindIndex(it => it == ItemType.Tank);
        int crewIndex = action.itemTypes.FindIndex(it => it == ItemType.Crew);
        int vipIndex = action.itemTypes.FindIndex(it => it == ItemType.VIPSubscription);

        tankId = action.itemIds[tankIndex];
        crewImage.spriteName = Query.instance.GetDefaultCrewByID(action.itemIds[crewIndex]).name;
        vipText.text = string.Format(Localization.Get("offerPopups.vip"), action.amounts[vipIndex]);

        if (!SystemInfo.supportsRenderTextures)
        {
            previewTexture.gameObject.SetActive(false);
        }
        modelPreview = FindObjectOfType<ModelPreview>();
        modelPreview.Show(Query.instance.GetDefaultUnit(action.itemIds[tankIndex]));
    }

    public override void Refresh()
    {
        modelPreview.Show(Query.instance.GetDefaultUnit(tankId));
    }
}
