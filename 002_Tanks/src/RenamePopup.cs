/*
 * Shows a rename popup prefilled with the current name. SetData shows the price text and chooses
 * the free button when the user lacks the ChangeName flag, or the gold button with its price
 * otherwise. Editing the input disables both buttons while the text still matches the current
 * name.
 */
using System;
using UnityEngine;

public class RenamePopup : UIMenu
{
    public UIInput inputName;
    public UILabel labelNextPrice;
    public UILabel labelButtonPrice;
    public UIButton buttonForGold;
    public UIButton buttonForFree;

    private Action<string> onYes;

    public static void Show(Action<string> onYes = null)
    {
        GameObject go = Create<UIRoot, RenamePopup>("GUI/popups/profile/rename/RenamePopup", Vector4.zero);
        RenamePopup menu = go.GetComponent<RenamePopup>();
        menu.onYes = onYes;
        menu.inputName.value = Query.instance.CurrentUser.name;
        menu.Init(() => menu.SetData());
    }

    public void SetData()
    {
        labelNextPrice.text = string.Format(Localization.Get("nameChange.labelPriceInfo"), Query.instance.ChangeNamePrice);
        UpdateButtonStateChangeName();
    }

    public void OnBtnClickRename()
    {
        if (onYes != null)
        {
            // NGUI symbol markup is stripped before the name is passed on. The popup closes only
            // if an onYes callback was given.
            onYes(NGUIText.StripSymbols(inputName.value));
            Close();
        }
    }

    private void UpdateButtonStateChangeName()
    {
        // The free rename is offered only while the ChangeName flag is unset.
        bool canHaveFree = !Query.instance.CurrentUser.HasFlag(Tanks.Flags.ChangeName);
        buttonForFree.gameObject.SetActive(canHaveFree);
        buttonForGold.gameObject.SetActive(!canHaveFree);

        labelButtonPrice.text = Query.instance.ChangeNamePrice.ToString();
    }

    public void OnChangeInputName()
    {
        // Keeps the buttons disabled while the input equals the current name.
        buttonForFree.isEnabled = Query.instance.CurrentUser != null && !Query.instance.CurrentUser.name.Equals(inputName.value);
        buttonForGold.isEnabled = Query.instance.CurrentUser != null && !Query.instance.CurrentUser.name.Equals(inputName.value);
    }

}
