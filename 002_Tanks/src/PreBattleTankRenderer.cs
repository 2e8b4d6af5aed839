/*
 * Draws one tank row with icon, type name and health bar. The icon is loaded from DLC data and
 * falls back to Resources under Textures/Tanks. When health is hidden, the bar is full and the
 * label reads "?/?".
 */
using Tanks;
using UnityEngine;

public class PreBattleTankRenderer : MonoBehaviour
{
    public GameObject healthContainer;
    public UILabel tankName;
    public UILabel hpLabel;
    public UITexture icon;
    public Transform hpBar;

    public void SetData(DefaultUnit defaultUnit, bool allowShowHealth, int currentHp = 0)
    {
        icon.mainTexture = DLCManager.GetData<Texture>(defaultUnit.GetIcon()) ?? Resources.Load<Texture>("Textures/Tanks/" + defaultUnit.GetIcon());
        tankName.text = defaultUnit.GetTankType();
        int maxHp = defaultUnit.maxHP;
        // The bar's X scale is the health fraction, for example 150 of 300 HP gives 0.5 and the
        // label "150/300".
        hpBar.localScale = new Vector3(!allowShowHealth ? 1f :  (float)currentHp / (float)maxHp, 1f, 1f);
        hpLabel.text = !allowShowHealth ? "?/?" : currentHp + "/" + maxHp;
    }

    public void OnDestroy()
    {
        // The texture reference is dropped when the row is destroyed.
        icon.mainTexture = null;
    }
}
