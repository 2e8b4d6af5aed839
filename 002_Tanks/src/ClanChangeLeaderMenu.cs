/*
 * Confirmation popup for handing clan leadership to a member for a price read from settings. Show
 * creates the popup under the UI root and fills it once Init completes. On confirm, the player's
 * money is checked locally first. If there is enough, ChangeClanOwnerByTag is sent with the
 * member's "#" tag. On success the local user is updated and charged, and onChange runs before the
 * popup closes.
 */
using System;
using UnityEngine;
using Tanks;

public class ClanChangeLeaderMenu : UIMenu {

	public UILabel labelName;
	public UISprite iconRank;
	public UILabel labelPrice;

	private Action onChange;
	private int price;
	private ClanMember clanMember;

	public static void Show(ClanMember clanMember, Action onChange = null) {
		GameObject go = Create<UIRoot, ClanChangeLeaderMenu>("GUI/popups/clan/ClanChangeLeaderMenu", Vector4.zero);
		ClanChangeLeaderMenu instance = go.GetComponent<ClanChangeLeaderMenu>();
		instance.clanMember = clanMember;
		instance.onChange = onChange;
		instance.Init(()=>{
			instance.SetData(clanMember);
		});
	}

	private void SetData(ClanMember clanMember) {
		this.labelName.text = clanMember.name;
		// The price is the numeric value of the ClanChangeOwner setting, truncated to an int.
		this.price = (int) Settings.Get<JSONObject>(Def.ClanChangeOwner).n;
		this.labelPrice.text = String.Empty + price;
		this.iconRank.spriteName = ClanService.GetMemberRankIconByPosition((Clan.RankType)clanMember.position);
	}

	public void OnBtnClickClose() {
		Debug.Log("OnBtnClickClose!");
		Close();
	}

	public void OnBtnClickChange() {
		Debug.Log("OnBtnClickChange!");

		// With too little money, a dialog is shown whose action button opens the gold screen, and
		// no request is sent.
		if (Query.instance.CurrentUser.GetMoney() < price) {
			DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"), Query.instance.PreparePriceDataStringParameters(0, price)), Localization.Get("ACTION"), delegate {
				MainScreen.instance.ShowGold();
			}, null, Localization.Get("YES"), Localization.Get("NO"));
			return;
		}
		// A wait screen covers the request, and both callbacks hide it.
		ActionScreen.Show(Localization.Get("WAIT"), String.Empty, String.Empty);
		ClanService.Instance.ChangeClanOwnerByTag(String.Format("#{0}", TriHex.GetCode(clanMember.id)), null, (RequestResult result) => {
			// Sets the local user's clan position to 6 and deducts the price locally, without
			// reloading either value from the server.
			Query.instance.CurrentUser.clan_position = 6;
			Query.instance.CurrentUser.SpendMoney(price);
			ActionScreen.Hide();
			FastPopup.Show(Localization.Get("clanChangeLeaderMenu.clanLeaderChangedSuccessfully"), String.Empty, null, null, null, 0.5f);
			ProcessAction(onChange);
			Close();
		}, (RequestResult error) => {
			ActionScreen.Hide();
			DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
		});
	}
}
