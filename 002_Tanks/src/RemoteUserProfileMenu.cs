/*
 * Shows another player's profile popup, either fetched by user id behind a wait screen or filled
 * directly from a given profile. FillViewWithUserProfile stores the profile that the clan, invite,
 * mail and duel buttons read, so those buttons need it loaded first. It sets the labels and the
 * clan block, and FillTankInfo lays out five tank slots with their summed power. Request errors
 * and failures close the popup and hide the wait screen.
 */
using UnityEngine;

/// <summary>
/// Not my user profile
/// </summary>
public class RemoteUserProfileMenu : UIMenu
{
    /// <summary>
    /// Battle tag (#code)
    /// </summary>
    public UILabel labelBattleTag;

    /// <summary>
    /// Name next to avatar 
    /// </summary>
    public UILabel labelPlayerName;

    /// <summary>
    /// Level next to avatar
    /// </summary>
    public UILabel labelPlayerLevel;

    /// <summary>
    /// Rating number
    /// </summary>
    public UILabel labelPlayerArenaRating;

    /// <summary>
    /// Number of battleStatisticsVictory
    /// </summary>
    public UILabel labelBattleStatisticsVictory;

    /// <summary>
    /// Number of battleStatisticsDefeat
    /// </summary>
    public UILabel labelBattleStatisticsDefeat;

    /// <summary>
    /// Number of battleStatisticsDraw
    /// </summary>
    public UILabel labelBattleStatisticsDraw;

    /// <summary>
    /// Name of the user clan
    /// </summary>
    public UILabel labelClanName;

    public UISprite iconClanRank;

    public UISprite iconClanLogo;

    public UISprite iconNoClan;

    public UIButton buttonInvite;

    public UILabel labelTotalPowerValue;

    public UIGrid tankGrid;

    public GameObject tankPrefab;

    /// <summary>
    /// Set only by FillViewWithUserProfile.
    /// </summary>
    private UserProfile userProfile;

    /// <summary>
    /// Assigned only by the user-id overload of Show.
    /// </summary>
    private static RemoteUserProfileMenu instance;

    public static void Show(int userId)
    {
        var newObj = UIMenu.Create<UIRoot, RemoteUserProfileMenu>("GUI/popups/profile/RemoteProfilePopup", Vector4.zero);
        instance = newObj.GetComponent<RemoteUserProfileMenu>();
        // No Init callback here; SetData starts the profile request, and its success handler fills
        // the view.
        instance.Init(null);

        instance.SetData(userId);
        ActionScreen.Show(Localization.Get("WAIT"));
    }

    public static RemoteUserProfileMenu Show(UserProfile userProfile)
    {
        var newObj = Create<UIRoot, RemoteUserProfileMenu>("GUI/popups/profile/RemoteProfilePopup", Vector4.zero);
        var remoteUserProfileMenu = newObj.GetComponent<RemoteUserProfileMenu>();
        remoteUserProfileMenu.Init(() => remoteUserProfileMenu.SetData(userProfile));
        return remoteUserProfileMenu;
    }

    /// <summary>
    /// Sets the data from server.
    /// </summary>
    private void SetData(int userId)
    {
        UserService.Instance.GetPlayerProfileById(userId, null, FillViewWithUserProfile, OnRequestError, OnRequestFail);
    }

    private void SetData(UserProfile userProfile)
    {
        FillViewWithUserProfile(userProfile);
    }

    public void OnBtnClickClose()
    {
        Close();
    }

    public void OnBtnClickViewClan()
    {
        ActionScreen.Show(Localization.Get("WAIT"));
        // With no clan, id 0 is requested. On success the clan profile opens and this popup
        // closes.
        ClanService.Instance.GetClanById(userProfile.clan == null ? 0 : userProfile.clan.id, null, clan =>
        {
            ActionScreen.Hide();
            ClanRemoteProfileMenu.Show(clan, true);
            Close();
        }, error =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }

    public void OnBtnClickInviteToClan()
    {
        // Passes the same "#code" battle tag that is shown in labelBattleTag.
        ClanInviteMenu.Show(string.Format("#{0}", Tanks.TriHex.GetCode(userProfile.id)));
    }

    public void OnBtnMailClick()
    {
        Close();
        // Passes the code without the leading '#'.
        MailPopup.Show(Tanks.TriHex.GetCode(userProfile.id));
    }

    public void OnBtnClickInviteToDuel()
    {
        DuelContext ctx = new DuelContext();
        // The duel selection is loaded from and saved back to the device, so the last picked squad
        // is offered again.
        ctx.selectedTanks = Tanks.Heap.GetTankSelectionFromDevice(Tanks.BattleType.Duel);
        MainScreen.instance.ShowSelectionUnits(ctx, (selection) =>
        {
            Tanks.Heap.selectedUnits = selection;
            Tanks.Heap.SaveTankSelectionToDevice(selection, Tanks.BattleType.Duel);
            MainScreen.instance.ShowCampaignMap();
            // Sends a pipe-delimited invite with four fields: "duel", "invite", the sender's name
            // and the selected squad's total power.
            ChatManager.Instance.PrivateMessage(userProfile, "duel|invite|" + Query.instance.CurrentUser.name + "|" + Tanks.Heap.selectedSquadTotalPower);
        });
    }

    /// <summary>
    /// Fills the view with user profile.
    /// </summary>
    private void FillViewWithUserProfile(UserProfile userProfile)
    {
        // Hides the wait screen that the user-id overload of Show put up.
        ActionScreen.Hide();
        this.userProfile = userProfile;
        labelPlayerName.text = userProfile.name;
        labelPlayerLevel.text = string.Empty + userProfile.level;
        labelBattleTag.text = string.Format("#{0}", Tanks.TriHex.GetCode(userProfile.id));
        labelPlayerArenaRating.text = userProfile.rating.ToString();
        // stats is indexed by BattleResult values, so it must have an entry for each of Victory,
        // Defeat and Draw.
        labelBattleStatisticsVictory.text = string.Empty + userProfile.stats[(int) Tanks.BattleResult.Victory];
        labelBattleStatisticsDefeat.text = string.Empty + userProfile.stats[(int)Tanks.BattleResult.Defeat];
        labelBattleStatisticsDraw.text = string.Empty + userProfile.stats[(int)Tanks.BattleResult.Draw];
        if(userProfile.clan == null)
        {
            iconNoClan.gameObject.SetActive(true);
            iconClanLogo.gameObject.SetActive(false);
            labelClanName.text = Localization.Get("profileMenu.noDivision");
            iconClanRank.spriteName = string.Empty;
            // By the operators as written, a Major or Colonel needs a clan id above 0, while an
            // Owner position enables inviting on its own.
            if(Query.instance.CurrentUser.clan_id > 0 && 
                (Query.instance.CurrentUser.clan_position == (int)Clan.RankType.RankMajor || 
                    Query.instance.CurrentUser.clan_position == (int)Clan.RankType.RankColonel) ||
                    Query.instance.CurrentUser.clan_position == (int)Clan.RankType.RankOwner)
            {
                buttonInvite.isEnabled = true;
            }
            else
            {
                buttonInvite.isEnabled = false;
            }
        }
        else
        {
            iconNoClan.gameObject.SetActive(false);
            iconClanLogo.gameObject.SetActive(true);
            // A player who is already in a clan can't be invited; the icon shows the viewed
            // player's own rank.
            buttonInvite.isEnabled = false;
            labelClanName.text = userProfile.clan.name;
            iconClanRank.spriteName = Clan.GetRankIcon((Clan.RankType)userProfile.clan_position);
            iconClanLogo.spriteName = Clan.GetClanIconByLogoKey(userProfile.clan.logo);
        }
        FillTankInfo();
    }

    private void FillTankInfo()
    {
        int totalPower = 0;
       
        UIUtility.ClearUIGridOrTable(tankGrid.transform);

        // Always five slots. Example: with three best tanks, slots 0–2 show units and their power
        // is summed, and slots 3–4 get SetData(null).
        for(int i = 0; i < 5; ++i)
        {
            GameObject newSquadItem = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
            if(userProfile.bestTanks.Length > i)
            {
                var userUnit = Query.instance.GetDefaultUnit(userProfile.bestTanks[i]);
                newSquadItem.GetComponent<TournamentTankRenderer>().SetData(userUnit);
                totalPower += userUnit.power;
            }
            else
            {
                newSquadItem.GetComponent<TournamentTankRenderer>().SetData(null);
            }
            tankGrid.transform.parent.gameObject.BringForwardInParent(newSquadItem);

        }
        tankGrid.Reposition();
        // The value ends with " /", so another label presumably follows it.
        labelTotalPowerValue.text = totalPower.ToString() + " /";
    }

    private void OnRequestError(RequestResult requestResult)
    {
        Close();
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(requestResult.ErrorKey));
    }

    private void OnRequestFail(string failMessage)
    {
        // Unlike OnRequestError, a failure closes the popup without any dialog.
        Close();
        ActionScreen.Hide();
    }
}
