/*
 * Fills the reward panel shown for a finished campaign, with one LevelUpRewardRenderer per reward
 * type arranged in a UIGrid.
 */
using System.Collections;
using Hashtable = ExitGames.Client.Photon.Hashtable;

using UnityEngine;
using Tanks;

public class FinishedCampaignRewardRenderer : MonoBehaviour
{
	public LevelUpRewardRenderer experienceRewardRenderer;
	public LevelUpRewardRenderer moneyRewardRenderer;
	public LevelUpRewardRenderer productionPointsRewardRenderer;
	public LevelUpRewardRenderer goldRewardRenderer;
	public LevelUpRewardRenderer powerUpRewardRenderer;
	public UIGrid uiGridRewards;
	
	/// <summary>
	/// Each renderer is shown only when its amount is above zero, but every renderer still receives
	/// its value and sprite name. The power-up renderer is always hidden here.
	/// </summary>
	public void SetData(int moneyBonus, int expBonus, UserCrew crewBonus, int productionPoints, int gold = 0)
	{
		experienceRewardRenderer.gameObject.SetActive(expBonus > 0);
		moneyRewardRenderer.gameObject.SetActive(moneyBonus > 0);
		productionPointsRewardRenderer.gameObject.SetActive(productionPoints > 0);
		goldRewardRenderer.gameObject.SetActive(gold > 0);
		experienceRewardRenderer.SetData(expBonus, "experience_01");
		moneyRewardRenderer.SetData(moneyBonus, "money");
		productionPointsRewardRenderer.SetData(productionPoints, "production_01");
		goldRewardRenderer.SetData(gold, "gold");
		powerUpRewardRenderer.gameObject.SetActive(false);
		// Runs after the visibility changes so the grid lays out only the renderers that are now
		// active.
		uiGridRewards.Reposition();
	}
}
