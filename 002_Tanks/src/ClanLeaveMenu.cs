/*
 * Confirms leaving the current clan: the label shows the name of the clan cached in Query, and
 * OnBtnClickLeave sends the leave request behind a wait screen.
 */
using System;
using UnityEngine;

public class ClanLeaveMenu : UIMenu
{
    public UILabel labelName;

    private Action onLeave;

    public static void Show(Action onLeave)
    {
        GameObject menu = Create<UIRoot, ClanLeaveMenu>("GUI/popups/clan/ClanLeaveMenu");
        ClanLeaveMenu instance = menu.GetComponent<ClanLeaveMenu>();
        instance.onLeave = onLeave;
        instance.Init(instance.SetData);
    }

    private void SetData()
    {
        labelName.text = Query.instance.clan.name;
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }

    public void OnBtnClickLeave()
    {
        Debug.Log("OnBtnClickLeave!");
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        ClanService.Instance.LeaveClan(null, result =>
        {
            // On success the cached clan state is cleared: the user's clan id and position reset
            // to 0, the cached clan and member list are set to null, and the clan chat is left
            // before onLeave runs.
            Query.instance.CurrentUser.clan_id = 0;
            Query.instance.CurrentUser.clan_position = 0;
            Query.instance.clan = null;
            Query.instance.clanMembers = null;
            ChatManager.Instance.LeaveClanChat();
            ActionScreen.Hide();
            FastPopup.Show(Localization.Get("clanLeaveMenu.leaveClanSuccessfully"));
            ProcessAction(onLeave);
            Close();
        }, error =>
        {
            // On failure, nothing cached changes and the menu stays open with the localized error.
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }
}
