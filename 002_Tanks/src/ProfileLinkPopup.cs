/*
 * Confirmation popup for linking or unlinking a social account. Show instantiates the prefab and
 * passes Init a closure that fills the labels and stores the two callbacks, which the Yes and No
 * buttons run before closing.
 */
using System;
using UnityEngine;

public class ProfileLinkPopup : UIMenu
{
    /// <summary>
    /// Иконка социальной сети
    /// </summary>
    public UISprite socialIcon;

    /// <summary>
    /// Заголовок окна
    /// </summary>
    public UILabel titleLabel;

    /// <summary>
    /// Описания для сощиальной сети
    /// </summary>
    public UILabel descLabel;

    /// <summary>
    /// Надпись над списком операций
    /// </summary>
    public UILabel actionLabel;


    private Action onYesClick;

    private Action onNoClick;

    public static ProfileLinkPopup Show(Action onYesClick, Action onNoClick, string info, bool isUnlink = false)
    {
        GameObject go = Create<UIRoot, ProfileLinkPopup>("GUI/popups/profile/link/ProfileLinkPopup");
        ProfileLinkPopup instance = go.GetComponent<ProfileLinkPopup>();
        // Init takes a parameterless action, so the arguments reach SetData through this closure.
        instance.Init(() => instance.SetData(onYesClick, onNoClick, info, isUnlink));

        return instance;
    }

    public void SetData(Action onYesClick, Action onNoClick, string info, bool isUnlink)
    {
        this.onYesClick = onYesClick;
        this.onNoClick = onNoClick;

        // The isUnlink flag switches all three labels to the unlink keys, and in unlink mode the
        // info argument is ignored, so callers may pass null.
        titleLabel.text = Localization.Get(!isUnlink ? "profileLinkPopup.title" : "profileUnLinkPopup.title");
        //Если это анлинк то нужно показать другой дескриптион
        descLabel.text = (!isUnlink) ? info : Localization.Get("profileUnLinkPopup.desc");
        actionLabel.text = Localization.Get(!isUnlink ? "profileLinkPopup.action" : "profileUnLinkPopup.action");
    }
	
    public void OnYesClick()
    {
        ProcessAction(onYesClick);
        Close();
    }

    public void OnNoClick()
    {
        ProcessAction(onNoClick);
        Close();
    }
}
