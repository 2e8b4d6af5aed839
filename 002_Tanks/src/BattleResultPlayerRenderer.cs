/*
 * One player's line in a team's battle results: name, level and clan, the damage the player's
 * vehicles dealt and the vehicles they destroyed, and a mark when one of the player's vehicles is
 * among the battle's best. The name is drawn in the team's colour.
 */
using System.Collections.Generic;
using UnityEngine;
using Tanks;

public class BattleResultPlayerRenderer : MonoBehaviour
{
    private static readonly Color32 AllyColor = new Color32(0xb9, 0xdb, 0x47, 0xff);
    private static readonly Color32 EnemyColor = new Color32(0xf5, 0x32, 0x33, 0xff);

    public UILabel nameLabel;
    public UILabel levelLabel;
    public UILabel clanLabel;
    public UILabel damageLabel;
    public UILabel killsLabel;
    public GameObject bestTankMark;

    public void SetData(UserBattleResult result, List<UnitBattleResult> bestTanks, bool isAlly)
    {
        int damage = 0;
        int kills = 0;
        bool hasBestTank = false;
        foreach (UnitBattleResult unit in result.units)
        {
            damage += unit.inflictedDamage;
            kills += unit.destroyedUnits;
            hasBestTank |= bestTanks != null && bestTanks.Contains(unit);
        }

        nameLabel.text = result.user.Name;
        nameLabel.color = isAlly ? AllyColor : EnemyColor;
        levelLabel.text = result.user.Level.ToString();
        clanLabel.text = result.user.ClanName ?? string.Empty;
        damageLabel.text = damage.ToString();
        killsLabel.text = kills.ToString();
        bestTankMark.SetActive(hasBestTank);
    }
}
