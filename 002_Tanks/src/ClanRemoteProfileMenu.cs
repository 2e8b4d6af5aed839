/*
 * Shows another clan's profile read-only, with an optional join. Show stores the clan and
 * callback, and Init fills the status and member lists. The join button appears only when the user
 * has no clan (clan_id 0) and allowJoin is set. Joining first passes through ClanJoinMenu, then
 * sends the server request.
 */
using UnityEngine;

public class ClanRemoteProfileMenu : UIMenu
{
	[SerializeField]
	public ClanStatusContainer statusContainer;
	
	[SerializeField]
	public ClanProfileMembersContainerRenderer membersContainer;

	[SerializeField]
	public GameObject btnJoin;
	
	
	private System.Action onJoin;

	private Clan clan;


	public static void Show(Clan clan, bool allowJoin = true, System.Action onJoin = null)
	{
		GameObject go = Create<UIRoot, ClanRemoteProfileMenu>("GUI/popups/clan/ClanRemoteProfileMenu");
		ClanRemoteProfileMenu instance = go.GetComponent<ClanRemoteProfileMenu>();
		
		instance.clan = clan;
		instance.onJoin = onJoin;
		instance.Init(() => {
			instance.SetData(allowJoin);
		});
	}
	
	
	private void SetData(bool allowJoin)
	{
		btnJoin.SetActive(Query.instance.CurrentUser.clan_id == 0 && allowJoin);
		statusContainer.SetData(clan);
		membersContainer.SetData(clan, false);
	}
	
	public void OnBtnClickJoin()
	{
		Debug.Log("OnBtnClickJoin!");
		
		ClanJoinMenu.Show(clan.join_price,
		                  clan.name,
		                  OnJoin);
	}
	
	public void OnBtnClickClose()
	{
		Debug.Log("OnBtnClickClose!");
		
		Close();
	}
	
	private void OnJoin()
	{
		ActionScreen.Show(Localization.Get("WAIT"));
		ClanService.Instance.JoinClanManual(clan.id,
		                                    onJoinClan: (Clan resultClan) => {
			Query.instance.clan = resultClan;
			
			Query.instance.CurrentUser.clan_id = resultClan.id;
			Query.instance.CurrentUser.clan_position = 6;
			Query.instance.CurrentUser.SpendMoney(resultClan.join_price);

			Query.instance.MoneyChanged();
			
			ChatManager.Instance.JoinClanChat(resultClan.id, true);

			ActionScreen.Hide();
			
			FastPopup.Show(Localization.Get("clanProfileMenu.okManualJoinSuccessfully"), string.Empty);
			ProcessAction(this.onJoin);
			Close();
		},
		onError: (RequestResult error) => {
			ActionScreen.Hide();
			DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
		});
	}
}
