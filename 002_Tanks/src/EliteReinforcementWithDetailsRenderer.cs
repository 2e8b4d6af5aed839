/*
 * Shows an offer of a tank plus an Item stack. SetData reads the tank id and the stack amount,
 * shown as "x5" for amount 5, from the same index of the action's parallel lists, then shows the
 * tank in the scene's ModelPreview. Refresh finds the preview again and shows the stored tank.
 */
using Tanks;
using UnityEngine;

public class EliteReinforcementWithDetailsRenderer : BaseOfferRenderer
{
    private ModelPreview modelPreview;
    public UITexture previewTexture;
    public UILabel detailsCountLabel;

    private int tankId;

    public override void SetData(UserAction action)
    {
        int tankIndex = action.itemTypes.FindIndex(it => it == ItemType.Tank);
        int detIndex = action.itemTypes.FindIndex(it => it == ItemType.Item);

        tankId = action.itemIds[tankIndex];
        detailsCountLabel.text = "x" + action.amounts[detIndex];

        // Without render texture support, the preview is hidden and no ModelPreview is looked up.
        if (!SystemInfo.supportsRenderTextures)
        {
            previewTexture.gameObject.SetActive(false);
            return;
        }
        modelPreview = FindObjectOfType<ModelPreview>();
        modelPreview.Show(Query.instance.GetDefaultUnit(action.itemIds[tankIndex]));
    }

    public override void Refresh()
    {
        modelPreview = FindObjectOfType<ModelPreview>();
        modelPreview.Show(Query.instance.GetDefaultUnit(tankId));
    }
}
