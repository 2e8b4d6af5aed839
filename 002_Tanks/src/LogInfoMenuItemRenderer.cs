/*
 * Fills one squad row with the unit's icon, roman tier, type label, localized name and power.
 */
using Tanks;
using UnityEngine;

public class LogInfoMenuItemRenderer : MonoBehaviour
{
    public UITexture iconTank;
    public UILabel labelTier;
    public UILabel labelType;
    public UILabel labelName;
    public UILabel labelPower;

    public void SetData(int power, DefaultUnit defaultUnit)
    {
        iconTank.mainTexture = DLCManager.GetData<Texture>(defaultUnit.GetIcon());
        // Falls back to the Textures/Tanks resource folder when DLC data has no texture under that
        // icon name.
        if (iconTank.mainTexture == null) {
            iconTank.mainTexture = Resources.Load<Texture>("Textures/Tanks/" + defaultUnit.GetIcon());
        }
        labelTier.text = Heap.romanTierSymbols[defaultUnit.tier];
        labelType.text = Tanks.TankTypeExt.GetLabel(defaultUnit.type);
        labelName.text = Localization.Get(defaultUnit.GetLocaleName());
        labelPower.text = "" + power;
    }

    public void OnDestroy()
    {
        // Drops the texture reference when the row is destroyed.
        iconTank.mainTexture = null;
    }
}
