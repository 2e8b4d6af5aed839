/*
 * Shows a single-tank offer. SetData stores the id of the action's Tank entry and shows that unit
 * in the scene's ModelPreview, and Refresh shows it again. The preview texture is hidden when
 * render textures are not supported.
 */
using Tanks;
using UnityEngine;

public class ReinforcementPackRenderer : BaseOfferRenderer
{
    private ModelPreview modelPreview;
    public UITexture previewTexture;

    private int tankId;

    public override void SetData(UserAction action)
    {
        int tankIndex = action.itemTypes.FindIndex(it => it == ItemType.Tank);

        tankId = action.itemIds[tankIndex];

        if (!SystemInfo.supportsRenderTextures)
        {
            previewTexture.gameObject.SetActive(false);
        }
        modelPreview = FindObjectOfType<ModelPreview>();
        modelPreview.Show(Query.instance.GetDefaultUnit(tankId));
    }

    public override void Refresh()
    {
        modelPreview.Show(Query.instance.GetDefaultUnit(tankId));
    }
}
