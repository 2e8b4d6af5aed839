/*
 * Main profile screen of the player's own clan, with members, bonuses and donation tabs plus a
 * tournament banner. Show creates it, and its Init step fills every container before selecting the
 * members tab. Containers report back through callbacks: donations and edits refresh status and
 * bonuses, and a leadership change re-checks which action buttons the user's position allows.
 * Update refreshes the tournament banner every half second.
 */
using UnityEngine;

public class ClanProfileMenu : UIMenu
{
	[SerializeField]
	public ClanProfileMembersContainerRenderer membersContainer;
	
	[SerializeField]
	public ClanProfileBonusContainerRenderer bonusContainer;
	
	[SerializeField]
	public ClanProfileDonateContainerRenderer donateContainer;
	
	[SerializeField]
	public ClanStatusContainer statusContainer;
	
	[SerializeField]
	public UILabel clanStatementLabel;
	
	[SerializeField]
	public UISprite inviteButtonIcon;
	
	[SerializeField]
	public UISprite editButtonIcon;
	
	[SerializeField]
	public UIWidget mailActionContainer;
	
	[SerializeField]
	public UIWidget inviteActionContainer;
	
	[SerializeField]
	public UIWidget editActionContainer;
	
	[SerializeField]
	public UILabel tournamentLabel;

	[SerializeField]
	public UISprite tournamentBg;
	
	[SerializeField]
	public Color activeTabLabelColor;
	
	[SerializeField]
	public Color inactiveTabLabelColor;
	
	private System.Action onLeaveClan;
	
	private Clan			currentClan;
	
	/// <summary>
	/// Starts at None, the enum's default, so the first OnMembersTabClick really switches
	/// containers.
	/// </summary>
	private Tab				currentTab;
	
	// Tournament
	private const float fxUpdateFrequency = 0.5f;	// sec
	private float fxUpdateTime;				// sec

	public static ClanProfileMenu Show(Clan clan, System.Action onLeaveClan)
	{
		GameObject go = Create<UIRoot, ClanProfileMenu>("GUI/popups/clan/ClanProfileMenu", Vector4.zero, false);
		ClanProfileMenu instance = go.GetComponent<ClanProfileMenu>();

		instance.onLeaveClan = onLeaveClan;
		instance.Init(() => {
			instance.SetData(clan);
			instance.OnMembersTabClick();
		});

		return instance;
	}
	
	
	private void SetData(Clan clan)
	{
		currentClan = clan;
		
		statusContainer.SetData(clan);
		membersContainer.SetData(clan, true, UpdateOnChangeLeader, onLeaveClan);
		bonusContainer.SetData(clan);
		donateContainer.SetData(clan, UpdateOnDonate);
		
		SetStatement();
		
		// Mail and edit need position 2 or lower, and invite needs 3 or lower; a user at position
		// 3 sees only invite.
		mailActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 2);
		editActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 2);
		inviteActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 3);
		
		// The invite icon is hidden for RU and ES, and the edit icon only for RU.
		inviteButtonIcon.gameObject.SetActive(Localization.language != "RU" && Localization.language != "ES");
		editButtonIcon.gameObject.SetActive(Localization.language != "RU");
		
		UpdateTournament();
	}

	private void UpdateOnDonate()
	{
		statusContainer.UpdateData();
		bonusContainer.UpdateData();
	}
	
	/// <summary>
	/// Repeats the visibility rules from SetData because a leader change can change the user's own
	/// position.
	/// </summary>
	private void UpdateOnChangeLeader()
	{
		mailActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 2);
		editActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 2);
		inviteActionContainer.gameObject.SetActive(Query.instance.CurrentUser.clan_position <= 3);
    }

	private void ShowMembersTab()
	{
		// Each Show*Tab returns early when its tab is already current; the label colors and
		// sprites are still reapplied by the click handlers.
		if (currentTab == Tab.Members)
		{
			return;
		}
		
		membersContainer.gameObject.SetActive(true);
		bonusContainer.gameObject.SetActive(false);
		donateContainer.gameObject.SetActive(false);
		
		currentTab = Tab.Members;
	}
	
	private void ShowBonusesTab()
	{
		if (currentTab == Tab.Bonus)
		{
			return;
		}
		
		membersContainer.gameObject.SetActive(false);
		bonusContainer.gameObject.SetActive(true);
		donateContainer.gameObject.SetActive(false);
		
		currentTab = Tab.Bonus;
	}
	
	/// <summary>
	/// The donation container is tracked under the Settings value.
	/// </summary>
	private void ShowDonateTab()
	{
		if (currentTab == Tab.Settings)
		{
			return;
		}
		
		membersContainer.gameObject.SetActive(false);
		bonusContainer.gameObject.SetActive(false);
		donateContainer.gameObject.SetActive(true);
		
		currentTab = Tab.Settings;
	}
	
	public void OnBtnClickChangeStatement()
	{
		ClanStatementMenu.Show(currentClan, SetStatement);
	}
	
	private void SetStatement()
	{
		clanStatementLabel.text = currentClan.statement;
	}

	public void OnBtnClickInvite()
	{
		ClanInviteMenu.Show();
	}

	public void OnBtnClickMail()
	{
		ClanMailMenu.Show(currentClan);
	}

	public void OnBtnClickEdit()
	{
		ClanEditMenu.Show(currentClan, OnEditClan);
	}
	
	/// <summary>
	/// Reloads the clan from the server and merges it into Query.instance.clan, then refreshes
	/// status and bonuses.
	/// </summary>
	private void OnEditClan()
	{
		ActionScreen.Show(Localization.Get("WAIT"));
		ClanService.Instance.GetClanById(currentClan.id,
		                                 onGetClan: (Clan clan) => {
			Query.instance.clan.Update(clan);
			UpdateOnDonate();

			ActionScreen.Hide();
		},
		onError: (RequestResult error) => {
			DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
			ActionScreen.Hide();
		});
	}

	public void Update()
	{
		fxUpdateTime += Time.deltaTime;
		// Subtracting instead of zeroing keeps the leftover time, so the rate stays near one
		// refresh per 0.5 s; for example, reaching 0.55 starts the next interval at 0.05.
		if (fxUpdateTime >= fxUpdateFrequency)
		{
			fxUpdateTime -= fxUpdateFrequency;
		
			UpdateTournament();
		}
	}
		
	/// <summary>
	/// An active tournament shows the time until it ends, otherwise the time until the next one
	/// starts; each state has its own label and background colors.
	/// </summary>
	private void UpdateTournament()
	{
		if (TournamentService.Instance.IsTournamentActive())
		{
			tournamentLabel.text = string.Format(Localization.Get("clanProfileMenu.tournamentActive"),
			                                     Utility.TimeUtility.FormatTimeShort(TournamentService.Instance.GetTimeUntilTournamentEnd()));
			tournamentLabel.color = new Color32(187, 152, 71, 255);
			tournamentBg.color = new Color32(88, 33, 26, 255);
		}
		else
		{
			tournamentLabel.text = string.Format(Localization.Get("clanProfileMenu.tournamentInactive"),
			                                     Utility.TimeUtility.FormatTimeShort(TournamentService.Instance.GetTimeUntilNextTournament()));
			tournamentLabel.color = new Color32(152, 154, 90, 255);
			tournamentBg.color = new Color32(52, 53, 39, 255);
		}
	}
	
	[SerializeField]
	public UIButton membersTabButton;

	[SerializeField]
	public UIButton bonusesTabButton;
	
	[SerializeField]
	public UIButton donationTabButton;
	
	[SerializeField]
	public UILabel membersTabLabel;

	[SerializeField]
	public UILabel bonusesTabLabel;
	
	[SerializeField]
	public UILabel donationTabLabel;
	
	/// <summary>
	/// Each tab handler sets label colors and button sprites for all three tabs, then switches the
	/// visible container.
	/// </summary>
	public void OnMembersTabClick()	
	{
		membersTabLabel.color = activeTabLabelColor;
		bonusesTabLabel.color = inactiveTabLabelColor;
		donationTabLabel.color = inactiveTabLabelColor;
		
		membersTabButton.normalSprite = "tab_01";
		bonusesTabButton.normalSprite = "tab_inactive_01";
		donationTabButton.normalSprite = "tab_inactive_01";
		
		ShowMembersTab();
	}
	
	public void OnBonusesTabClick()	
	{
		membersTabLabel.color = inactiveTabLabelColor;
		bonusesTabLabel.color = activeTabLabelColor;
		donationTabLabel.color = inactiveTabLabelColor;
		
		membersTabButton.normalSprite = "tab_inactive_01";
		bonusesTabButton.normalSprite = "tab_01";
		donationTabButton.normalSprite = "tab_inactive_01";
		
		ShowBonusesTab();
	}

	public void OnDonationsTabClick()
	{
		membersTabLabel.color = inactiveTabLabelColor;
		bonusesTabLabel.color = inactiveTabLabelColor;
		donationTabLabel.color = activeTabLabelColor;
		
		membersTabButton.normalSprite = "tab_inactive_01";
		bonusesTabButton.normalSprite = "tab_inactive_01";
		donationTabButton.normalSprite = "tab_01";

		ShowDonateTab();
	}

	
	private enum Tab
	{
		None,
		Members,
		Bonus,
		Settings
	}
}
