/*
 * Confirmation popup for setting a clan member's rank. Show stores the member, target rank and
 * callback, then Init calls UpdateData to fill the labels. Confirm sends ChangeClanMemberRank
 * under a wait screen. On success the new rank is written into the local ClanMember, onChange runs
 * and the popup closes. On failure the localized error is shown and the popup stays open.
 */
using UnityEngine;
using Tanks;
using System;

public class ClanChangeRankMenu : UIMenu {

	public UILabel labelName;
	public UILabel labelRank;
	public UISprite iconRank1;
	public UISprite iconRank2;

	private Action onChange;
	private ClanMember clanMember;
	private Clan.RankType rankType;

	public static void Show(ClanMember clanMember, Clan.RankType rankType, Action onChange = null) {
		GameObject go = Create<UIRoot, ClanChangeRankMenu>("GUI/popups/clan/ClanChangeRankMenu", Vector4.zero);
		ClanChangeRankMenu instance = go.GetComponent<ClanChangeRankMenu>();
		instance.clanMember = clanMember;
		instance.rankType = rankType;
		instance.onChange = onChange;
		instance.Init(instance.UpdateData);
	}

	private void UpdateData() {
		labelName.text = clanMember.name;
		// The rank name comes from the key "clanPosition" followed by the rank's integer value.
		labelRank.text = string.Format(Localization.Get("clanChangeMenu.lblRank"), Localization.Get("clanPosition" + (int)rankType));
		// Both icons show the member's current rank, not the target rank.
		iconRank1.spriteName = iconRank2.spriteName = ClanService.GetMemberRankIconByPosition((Clan.RankType)clanMember.position);
	}

	public void OnBtnClickClose() {
		Debug.Log("OnBtnClickClose!");
		Close();
	}

	public void OnBtnClickChange() {
		Debug.Log("OnBtnClickChange!");
		
		ActionScreen.Show(Localization.Get("WAIT"), String.Empty, String.Empty);

		ClanService.Instance.ChangeClanMemberRank(
			clanMember.id,
			rankType,
			null,
			delegate(RequestResult result) {
				clanMember.position = (int)rankType;
				ActionScreen.Hide();
				FastPopup.Show(Localization.Get("clanChangeMenu.rankChangedSuccessfully"), String.Empty, null, null, null, 0.5f);
				ProcessAction(onChange);
				Close();
			},
			delegate(RequestResult error) {
				ActionScreen.Hide();
				DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
			}
		);
	}
}
