/*
 * Fills one best-tank card on the battle result screen from a UnitBattleResult. A null result
 * shows the empty container only. Otherwise, tier, class, name, flag, place, total upgrade level,
 * premium colour and ribbon, and owner details are set. A fixed 2×3 medal grid is then built, with
 * empty medals filling any slots the unit did not earn. SwitchView toggles the expanded flag and
 * repositions the medal grid one frame later.
 */
using System.Collections;
using Tanks;
using UnityEngine;

/// <summary>
/// Рендерер маленьких танков в экране результата боя
/// </summary>
public class BattleResultBestTankRenderer : MonoBehaviour
{
    public UIWidget fullContainer;
    public UIWidget emptyContainer;
    public UILabel tierLabel;
    public UILabel typeLabel;
    public UILabel nameLabel;
    public UISprite flagSprite;
    public UILabel placeLabel;
    public UIGrid medalGrid;
    public UISprite topBackground;
    public UIScrollView scrollView;
    public UISprite ribbon;
    public UILabel levelLabel;
    public UILabel ownerName;
    public UILabel ownerLevel;
    public UILabel ownerBattleTag;
    public UILabel ownerClan;

    public GameObject medalPrefab;
    public GameObject hintPositionForMedal;

    private bool isExpanded = false;
    private const int MEDALS_PER_ROW = 3;

    /// <summary>
    /// Indexed by the unit's premium value, so entries cover premium 0 through 4.
    /// </summary>
    public static readonly Color[] TIER_COLORS = {
        new Color32(89, 92, 46, 255),
        new Color32(139, 153, 162, 255),
        new Color32(223, 180, 78, 255),
        new Color32(223, 180, 78, 255),
        new Color32(113, 78, 56, 255)
    };
    public void Awake()
    {
    }
    public void SetData(int place, Tanks.UnitBattleResult unit)
    {
        if (unit == null)
        {
            fullContainer.gameObject.SetActive(false);
            emptyContainer.gameObject.SetActive(true);
            return;
        }

        fullContainer.gameObject.SetActive(true);
        emptyContainer.gameObject.SetActive(false);

        Tanks.DefaultUnit unitInfo = Query.instance.GetDefaultUnit(unit.defaultUnitID);
        tierLabel.text = Heap.romanTierSymbols[unitInfo.tier];
        typeLabel.text = ((TankType) unit.vehicleClass).GetLabel();
        // The name is treated as a localization key only when the result has an owner whose user
        // ID is not positive. Otherwise the raw name is shown.
        nameLabel.text = unit.currUser == null || unit.currUser.user.ID > 0 ? unit.name : Localization.Get(unit.name);
        flagSprite.spriteName = Tanks.UnitSideIcon.GetSideFlag(unitInfo.unit_side);
        placeLabel.text = string.Format(Localization.Get("battleResultMenu.placeValue"), place.ToString());
        var levels = unit.GetUpgradesFromJSON();
        // Total level is the sum of the first four upgrade levels plus one. For example, upgrades
        // 2, 1, 0, 3 show level 7.
        int totalLevel = levels[0] + levels[1] + levels[2] + levels[3] + 1;
        levelLabel.text = totalLevel.ToString();
        topBackground.color = TIER_COLORS[unitInfo.premium];

        // Premium 0, 1, 2 and 4 each get their own ribbon sprite. Any other value, including 3,
        // gets the default one.
        switch (unitInfo.premium)
        {
            case 0:
                ribbon.spriteName = "crew_tier_01";
                break;
            case 1:
                ribbon.spriteName = "crew_tier_03";
                break;
            case 2:
                ribbon.spriteName = "crew_tier_04";
                break;
            case 4:
                ribbon.spriteName = "crew_tier_02";
                break;
            default:
                ribbon.spriteName = "crew_tier_05";
                break;
        }

        var user = unit.currUser;
        if (user != null)
        {
            ownerName.text = user.user.Name;
            ownerLevel.text = user.user.Level.ToString();
            ownerClan.text = user.user.ClanName;
            // Bots get no tag. Other owners get "#" followed by TriHex.GetCode of their user ID.
            ownerBattleTag.text = user.user.IsBot ? string.Empty : string.Format("#{0}", Tanks.TriHex.GetCode(user.user.ID));
        }
        else
        {
            ownerName.text = ownerLevel.text = ownerClan.text = ownerBattleTag.text = string.Empty;
        }

        // Рисуем медали
        UIUtility.ClearUIGridOrTable(medalGrid.transform);
        // Six medal slots laid out three per line, so the grid always has two rows.
        int medalCount = 2*MEDALS_PER_ROW;
        medalGrid.maxPerLine = medalCount/2;

        foreach (var medalParam in unit.GetMedals())
        {
            // Real medals beyond the six slots are dropped.
            if (medalGrid.transform.childCount >= medalCount)
            {
                break;
            }
            var medal = NGUITools.AddChild(medalGrid.gameObject, medalPrefab);
            BattleResultMedalRenderer renderer = medal.GetComponent<BattleResultMedalRenderer>();
            renderer.SetData(medalParam, hintPositionForMedal);
        }

        Tanks.UnitBattleResult.MedalParams emptyMedals = new Tanks.UnitBattleResult.MedalParams(
            Tanks.UnitBattleResult.MedalGroup.none, 0,
            0, 0);

        // Fills from the current child count up to six. For example, two earned medals get four
        // empty placeholders, so the card's layout does not depend on how many medals were earned.
        for (int i = medalGrid.transform.childCount; i < medalCount; ++i)
        {
            var medal = NGUITools.AddChild(medalGrid.gameObject, medalPrefab);
            BattleResultMedalRenderer renderer = medal.GetComponent<BattleResultMedalRenderer>();
            renderer.SetData(emptyMedals, hintPositionForMedal);
        }

        medalGrid.Reposition();
    }

    public IEnumerator SwitchView()
    {
        isExpanded = !isExpanded;
        // Waits one frame before repositioning, so the grid is laid out on the frame after the
        // toggle.
        yield return null;
        medalGrid.Reposition();
    }
}
