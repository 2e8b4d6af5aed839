/*
 * Shows a text-input popup that searches for a player by tag or a division by name, and hands the
 * typed text to the caller's callback. Show stores the callback and the mode, then Init runs
 * SetData, which picks the localized texts and input limits for that mode.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TopSearchPopup : UIMenu
{
    public UILabel titleLabel;
    public UILabel searchLabel;
    public UIInput input;
    private bool searchForClan;
    private Action<string> onClick;

    public static TopSearchPopup Show(Action<string> onClick = null, bool searchForClan = false)
    {
        GameObject g = UIMenu.Create<UIRoot, TopSearchPopup>("GUI/popups/top/TopSearchPopup", Vector4.zero, true);
        TopSearchPopup instance = g.GetComponent<TopSearchPopup>();
        instance.onClick = onClick;
        instance.searchForClan = searchForClan;
        instance.Init(instance.SetData);
        return instance;
    }

    public void SetData()
    {
        // Each of these three texts picks the division or the player key by the searchForClan
        // flag.
        this.titleLabel.text = Localization.Get(this.searchForClan ? "topSearchPopup.divisionTitle" : "topSearchPopup.playerTitle");
        this.searchLabel.text = Localization.Get(this.searchForClan ? "topSearchPopup.divisionSearch" : "topSearchPopup.playerSearch");
        this.input.defaultText = Localization.Get(this.searchForClan ? "topSearchPopup.divisionInput" : "topSearchPopup.playerInput");
        // Player tags allow up to 5 characters and division names up to 15.
        this.input.characterLimit = !this.searchForClan ? 5 : 15;
        // A battle tag holds digits (TriHex), a division's name is a name: the rules stood the other way round.
        this.input.validation = this.searchForClan ? UIInput.Validation.Name : UIInput.Validation.Alphanumeric;
    }

    public void OnSearchClick()
    {
        // Passes the raw input, including empty text. The callbacks in TopPopup report empty
        // input, and the popup itself is not closed here.
        if (this.onClick != null)
        {
            this.onClick(this.input.value);
        }
    }
}
