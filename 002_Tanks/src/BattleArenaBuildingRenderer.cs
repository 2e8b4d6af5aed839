/*
 * Shows the arena's rating, or a reward icon when a new day has started since the last arena daily
 * reward. A click on a built arena on such a day shows the chest rewards for the player's sector.
 * The sector comes from cached battle state when present; otherwise it is fetched behind a wait
 * screen. The reward is claimed from the chest popup's callback. On other days the click opens the
 * rating menu.
 */
using Tanks;
using UnityEngine;
using Utility;

public class BattleArenaBuildingRenderer : BaseBuildingRenderer {
	public UIWidget ratingContainer;
	public UILabel ratingLabel;

	protected override void UpdateData() {
		base.UpdateData();

		// The badge is always shown here, overriding the threshold rule of the base class.
		resourceHolder.gameObject.SetActive(true);
		resourceIcon.spriteName = "reward_box_01";

		ratingLabel.text = Query.instance.CurrentUser.rating.ToString();

		if (TimeUtility.IsNewDay(Query.instance.CurrentUser.battleDailyRewardTime)) {
            resourceIcon.gameObject.SetActive(true);
			ratingContainer.gameObject.SetActive(false);
        } else {
			resourceIcon.gameObject.SetActive(false);
			ratingContainer.gameObject.SetActive(true);
        }
    }

	protected override void OnBuildingClick() {
		if (userBuilding.GetLevel() > 0) {
            if (TimeUtility.IsNewDay(Query.instance.CurrentUser.battleDailyRewardTime)) {
				// With a cached battle result, no state request is sent.
				var battle = ArenaService.Instance.GetCache<BattleRequestResult>();

		        if (battle == null) {
		            ActionScreen.Show(Localization.Get("WAIT"));

                    ArenaService.Instance.GetBattleState(null, result => {
		                // The sector from the fetched state selects the rank info whose
		                // dailyRewards are shown.
		                var battleId = Query.instance.GetRankInfoBySector(result.sector).dailyRewards;

		                ShopPurchaseComplete.ShowChestRewards(battleId, Localization.Get("ratingRewardPopup.arenaReward"), () => {
		                    // UpdateData runs right after the claim starts, and again when the
		                    // claim succeeds.
		                    ClaimReward(false, result.sector);

		                    UpdateData();
		                });

		                ActionScreen.Hide();
		            }, result => {
		                // On failure, the wait screen is hidden and the localized error key is
		                // shown.
		                ActionScreen.Hide();

		                DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
		            });
                }
		        else {
					var battleId = Query.instance.GetRankInfoBySector(battle.sector).dailyRewards;

		            ShopPurchaseComplete.ShowChestRewards(battleId, Localization.Get("ratingRewardPopup.arenaReward"), () => {
		                ClaimReward(false, battle.sector);

		                UpdateData();
		            });
		        }
			}
			else {
				MainScreen.instance.ShowRatingMenu();
			}
		}
	}

	/// <summary>
	/// true claims the best-level reward, with no refresh on success. Otherwise it claims the daily
	/// reward for the sector's rank info and refreshes on success. Both paths show errors through
	/// OnClaimError.
	/// </summary>
	public void ClaimReward(bool isBestLevelReward, int sector) {
	    if (isBestLevelReward) {
			ArenaService.Instance.ClaimBattleBestLevelReward(null, 
				null, 
				OnClaimError);
		} else {
    		ArenaService.Instance.ClaimBattleReward(Query.instance.GetRankInfoBySector(sector), 
    			null, 
				result => UpdateData(), 
				OnClaimError);
	    }
	}

	void OnClaimError(RequestResult result) {
	    DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}
}
