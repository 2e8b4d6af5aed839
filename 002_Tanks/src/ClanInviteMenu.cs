/*
 * Invite popup: Show can prefill the tag field, and OnBtnClickInvite normalizes the entered tag
 * and asks ClanService to invite that player. It closes on success and shows the localized error
 * otherwise.
 */
using System;
using Facebook.MiniJSON;
using UnityEngine;

public class ClanInviteMenu : UIMenu
{
    public UIInput inputTag;

    public static void Show(string battletag = "")
    {
        GameObject menu = Create<UIRoot, ClanInviteMenu>("GUI/popups/clan/ClanInviteMenu");
        ClanInviteMenu instance = menu.GetComponent<ClanInviteMenu>();
        instance.Init(() => instance.SetData(battletag));
    }

    private void SetData(string battletag = "")
    {
        if (!string.IsNullOrEmpty(battletag))
        {
            inputTag.value = battletag;
        }
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }

    public void OnBtnClickInvite()
    {
        Debug.Log("OnBtnClickInvite!");
        // Symbols are stripped, letters uppercased, and spaces and '#' trimmed from both ends,
        // then a single '#' is added back: " #ab12 " is sent as "#AB12".
        var tagName = NGUIText.StripSymbols(inputTag.value).ToUpperInvariant().Trim(' ', '#');
        if (string.IsNullOrEmpty(tagName))
        {
            DialogScreen.ShowInfo(Localization.Get("clanInviteMenu.errorTagNameIsEmpty"));
            return;
        }

        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        ClanService.Instance.InviteToClanByTag(string.Format("#{0}", tagName), null, result =>
        {
            ActionScreen.Hide();
            FastPopup.Show(Localization.Get("clanInviteMenu.okSendInviteByTagSuccessfully"));
            Close();
        }, error =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }
}
