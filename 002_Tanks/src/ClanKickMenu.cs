/*
 * Confirms removing a member. SetData shows the member's name and rank icon. OnBtnClickKick asks
 * ClanService to fire the member by id behind a wait screen, and runs the caller's onKick and
 * closes only on success.
 */
using System;
using UnityEngine;

public class ClanKickMenu : UIMenu
{
    public UILabel labelName;
    public UISprite iconRank;

    private ClanMember clanMember;
    private Action onKick;

    public static void Show(ClanMember clanMember, Action onKick)
    {
        GameObject menu = Create<UIRoot, ClanKickMenu>("GUI/popups/clan/ClanKickMenu");
        ClanKickMenu instance = menu.GetComponent<ClanKickMenu>();
        instance.onKick = onKick;
        instance.clanMember = clanMember;
        instance.Init(instance.SetData);
    }

    private void SetData()
    {
        labelName.text = clanMember.name;
        // The member's numeric position is cast straight to Clan.RankType to pick the icon.
        iconRank.spriteName = ClanService.GetMemberRankIconByPosition((Clan.RankType)clanMember.position);
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }

    public void OnBtnClickKick()
    {
        Debug.Log("OnBtnClickKick!");
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        ClanService.Instance.FireFromClanById(clanMember.id, null, result =>
        {
            ActionScreen.Hide();
            FastPopup.Show(Localization.Get("clanKickMenu.kickFromClanByNameSuccessfully"));
            ProcessAction(onKick);
            Close();
        }, error =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }
}
