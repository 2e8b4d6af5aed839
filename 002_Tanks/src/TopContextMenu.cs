/*
 * Opens a small menu next to a ranked player, with a button for their profile and, when allowed, a
 * button that invites them to the current user's clan. Show closes any menu held in the static
 * instance before it makes a new one from the prefab, and other screens close the open menu
 * through CloseInstance.
 */
using System.Runtime.CompilerServices;
using Tanks;
using UnityEngine;

public class TopContextMenu : UIMenu
{
    public UIButton inviteButton;
    public UIButton profileButton;
    public UIGrid grid;
    private UserBattle user;
    /// <summary>
    /// The menu that all the static calls share. Unity's null check also treats a destroyed menu as
    /// null.
    /// </summary>
    private static TopContextMenu instance;

    public static void CloseInstance()
    {
        if (instance != null)
        {
            instance.Close();
        }
    }

    public void OnClick()
    {
        instance.Close();
    }

    public void OnInviteClick()
    {
        // Turns the user id into a tag with TriHex.GetCode and sends the invite with it. Success
        // shows a short popup, and failure shows a dialog with the localized error key.
        ClanService.Instance.InviteToClanByTag(TriHex.GetCode(this.user.userId), null, delegate (RequestResult a) {
            FastPopup.Show(Localization.Get("clanInviteMenu.okSendInviteByTagSuccessfully"), string.Empty, null, null, null, 0.5f);
        }, delegate (RequestResult result) {
            DialogScreen.ShowInfo(Localization.Get(result.ErrorKey), null, null, null, null);
        }, null);
    }

    public void OnProfileClick()
    {
        RemoteUserProfileMenu.Show(this.user.userId);
    }

    public void SetData(UserBattle userBattle)
    {
        this.user = userBattle;
        // Number of button rows: profile plus invite, or one row when invite is hidden.
        int totalHeight = 2;
        // The invite button stays only when the target has no clan and the current user's
        // clan_position is between 1 and 3.
        if ((userBattle.userProfile.clan != null) || ((Query.instance.CurrentUser.clan_position < 1) || (Query.instance.CurrentUser.clan_position > 3)))
        {
            totalHeight = 1;
            this.inviteButton.gameObject.SetActive(false);
        }
        // Each row adds 100 and there is a margin of 6, which gives 206 for two buttons and 106
        // for one.
        base.GetComponent<UISprite>().height = (totalHeight * 100) + 6;
        // Lays out the remaining buttons again, so no gap is left where the invite button was.
        this.grid.Reposition();
    }

    public static void Show(UserBattle userBattle, GameObject go)
    {
        if (instance != null)
        {
            instance.Close();
        }
        GameObject prefab = Resources.Load("GUI/popups/top/elements/TopContextMenu") as GameObject;
        instance = NGUITools.AddChild(go, prefab).GetComponent<TopContextMenu>();
        // Brings the new menu to the front among the parent's children, so it draws above the list
        // rows.
        NGUIToolsExt.BringForwardInParent(go, instance.gameObject);
        instance.SetData(userBattle);
    }
}
