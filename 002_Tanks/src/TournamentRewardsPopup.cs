/*
 * Lists reward tiers for the tournament or deathmatch mode and highlights the row that matches the
 * player's place. Each Show method stores the place on the new popup and keeps that popup in the
 * static instance field. It then hands the matching SetData method to Init, which reads the stored
 * place while building rows.
 */
using Tanks;
using UnityEngine;

public class TournamentRewardsPopup : UIMenu
{
    private static TournamentRewardsPopup instance;

    private int place;

    public UIGrid grid;
    public GameObject rewardsPrefab;

    public static TournamentRewardsPopup ShowTournament(int place)
    {
        GameObject popupObject = Create<UIRoot, TournamentRewardsPopup>("GUI/popups/tournament/TournamentRewardsPopup", Vector4.zero, true);
        instance = popupObject.GetComponent<TournamentRewardsPopup>();
        instance.place = place;
        instance.Init(instance.SetDataForTournament);

        return instance;
    }

    public static TournamentRewardsPopup ShowDeathMatch(int place)
    {
        GameObject popupObject = Create<UIRoot, TournamentRewardsPopup>("GUI/popups/tournament/TournamentRewardsPopup", Vector4.zero, true);
        instance = popupObject.GetComponent<TournamentRewardsPopup>();
        instance.place = place;
        instance.Init(instance.SetDataForDeathMatch);

        return instance;
    }

    public void SetDataForTournament()
    {
        var allRewards = Query.instance.tournamentSettings.rewards;
        for (int i = 0; i < allRewards.Length; i++)
        {
            var record = allRewards[i];
            GameObject go = NGUITools.AddChild(grid.gameObject, rewardsPrefab);
            // Place ranges are inclusive, so place 5 highlights the row with bounds 4 and 6.
            go.GetComponent<TournamentRewardRangeRenderer>().SetData(i, record, place >= record.Value1 && place <= record.Value2);
        }

        grid.Reposition();
    }

    public void SetDataForDeathMatch()
    {
        var allRewards = Query.instance.deathMatchRewards;
        for (int i = 0; i < allRewards.Count; i++)
        {
            var record = allRewards[i];
            GameObject go = NGUITools.AddChild(grid.gameObject, rewardsPrefab);
            // Here place is compared with the zero-based row index, so place 0 highlights the
            // first row.
            go.GetComponent<TournamentRewardRangeRenderer>().SetData(i, record, place == i);
        }

        grid.Reposition();
    }
}
