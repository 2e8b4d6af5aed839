/*
 * Lists the current user's clan skills and handles upgrading them. SetData rebuilds one row per
 * entry of user.skills, while UpdateData refreshes the existing rows in place. The upgrade handler
 * checks the next level's settings and the user's money before calling the service; on success it
 * updates the local user and the rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClanProfileBonusContainerRenderer : MonoBehaviour
{
	[SerializeField]
	public GameObject	clanSkillPrefab;
	[SerializeField]
	public UIGrid		gridClanSkills;
	
	[SerializeField]
	public UIScrollView scrollViewClanSkills;
	
	private Clan		clan;
	
	
	public void SetData(Clan clan)
	{
		this.clan = clan;
		
		UIUtility.ClearUIGridOrTable(gridClanSkills.transform);
		
		Tanks.User			user = Query.instance.CurrentUser;
		Dictionary<Clan.Skills, int>		skills = user.skills;
		
		foreach (KeyValuePair<Clan.Skills, int> entry in skills)
		{
			Clan.Skills skillType = entry.Key;
			GameObject newSkillRenderer = NGUITools.AddChild(gridClanSkills.gameObject, clanSkillPrefab);
			
			ClanProfileClanBonusRenderer rendererSkill = newSkillRenderer.GetComponent<ClanProfileClanBonusRenderer>();
			rendererSkill.SetData(skillType, entry.Value, ObBtnClickUpSkill);
		}
		
		// Reposition fires onReposition, so the scroll view resets only after the grid has laid
		// out its new rows.
		this.gridClanSkills.onReposition = scrollViewClanSkills.ResetPosition;
		this.gridClanSkills.Reposition();
	}
	
	private void ObBtnClickUpSkill(Clan.Skills skillType)
	{
		ClanSkillLevel		clanSkillLevelConfig;
		Tanks.User			user = Query.instance.CurrentUser;
		int					level = user.skills[skillType];
		
		// If no settings exist for level + 1, the click does nothing.
		if (!ClanService.Instance.GetSkillLevelSettings((int)skillType, level + 1, out clanSkillLevelConfig))
		{
			return;
		}

		// Money is checked locally so no request is sent when the price is out of reach.
		if (user.GetMoney() < clanSkillLevelConfig.money)
		{
			DialogScreen.ShowInfo(Localization.Get("ERRMONEY"));
			return;
		}
		
		ActionScreen.Show(Localization.Get("WAIT"));

		ClanService.Instance.BuyClanSkill(skillType,
		                                  onUpgradeSkill: (RequestResult result) => {
												// Money and level change locally only after the
												// server confirms; the price comes from the config
												// captured before the request.
												user.SpendMoney(clanSkillLevelConfig.money);
												user.UpgradeSkill(skillType);
												
												Query.instance.MoneyChanged();
												
												UpdateData();
												
												ActionScreen.Hide();
											
												FastPopup.Show("OK", string.Empty);
											},
		                                  onError: OnRequestError,
		                                  onFail: OnRequestFail);
	}

	public void UpdateData()
	{
		Tanks.User			user = Query.instance.CurrentUser;
		Dictionary<Clan.Skills, int>		skills = user.skills;
		
		// Each row's skill type is read back and looked up in user.skills; a type missing from the
		// dictionary throws KeyNotFoundException.
		for (int i = 0; i < gridClanSkills.transform.childCount; ++i)
		{
			Transform child = gridClanSkills.transform.GetChild(i);
			ClanProfileClanBonusRenderer rendererSkill = child.GetComponent<ClanProfileClanBonusRenderer>();
			
			Clan.Skills skillType = rendererSkill.GetSkillType();
			int level = skills[skillType];
			
			rendererSkill.SetData(skillType, level, ObBtnClickUpSkill);
		}
	}
	

	/// <summary>
	/// Both failure paths hide the wait screen before showing the localized message.
	/// </summary>
	private static void OnRequestError(RequestResult requestResult)
	{
		ActionScreen.Hide();
		
		DialogScreen.ShowInfo(Localization.Get(requestResult.ErrorKey));
	}
	
	private static void OnRequestFail(string failMessage)
	{
		ActionScreen.Hide();
		
		DialogScreen.ShowInfo(Localization.Get(failMessage));
	}
}
