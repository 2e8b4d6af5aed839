/*
 * Builds the battle results screen as two team sections, allies first and enemies second. Each
 * section has a coloured title and one row per player. Every SetData clears the old rows before
 * adding new ones, so calling it again replaces the list instead of adding to it.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class BattleResultTeamRenderer : MonoBehaviour
{
    public UILabel teamName;
    public UITable table;
    public GameObject playerPrefab;

    public void SetData(List<UserBattleResult> results, List<UnitBattleResult> bestTanks, bool isAlly = true)
    {
        // isAlly chooses both the title key and the colour: green for allies, red for enemies.
        this.teamName.text = Localization.Get((!isAlly) ? "battleResultMenu.team2" : "battleResultMenu.team1");
        this.teamName.color = (!isAlly) ? new Color32(0xf5, 0x32, 0x33, 0xff) : new Color32(0xb9, 0xdb, 0x47, 0xff);
        UIUtility.ClearUIGridOrTable(this.table.transform);
        using (List<UserBattleResult>.Enumerator enumerator = results.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                UserBattleResult playerResult = enumerator.Current;
                // Each player row gets the full bestTanks list and the team flag, so the row
                // renderer handles its own highlighting.
                NGUITools.AddChild(this.table.gameObject, this.playerPrefab).GetComponent<BattleResultPlayerRenderer>().SetData(playerResult, bestTanks, isAlly);
            }
        }
        // Repositions only after all rows are added, so the table is laid out once with every
        // player.
        this.table.Reposition();
    }
}

public class BattleResultTeamResultContainer : MonoBehaviour
{
    public UITable table;
    public UIScrollView scrollView;
    public GameObject teamPrefab;

    public void SetData(List<UserBattleResult> allyResults, List<UserBattleResult> enemyResults, List<UnitBattleResult> bestTanks)
    {
        UIUtility.ClearUIGridOrTable(this.table.transform);
        // The ally team is added before the enemy team, so allies appear first in the table.
        NGUITools.AddChild(this.table.gameObject, this.teamPrefab).GetComponent<BattleResultTeamRenderer>().SetData(allyResults, bestTanks, true);
        NGUITools.AddChild(this.table.gameObject, this.teamPrefab).GetComponent<BattleResultTeamRenderer>().SetData(enemyResults, bestTanks, false);
        this.table.Reposition();
        // The scroll view is reset after repositioning, so it starts at the top of the newly built
        // content.
        this.scrollView.ResetPosition();
    }
}
