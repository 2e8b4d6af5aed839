/*
 * Lets the player type a new crew name and confirm it. Show fills the popup's fields immediately,
 * then sets button state and price text inside Init. The first rename is free and later renames
 * cost gold. Both buttons stay disabled until the typed name is non-empty and differs from the
 * current one. The chosen name is handed to the onYes callback.
 */
using System;
using Tanks;
using UnityEngine;

public class RenameCrewPopup : UIMenu
{
	public UIInput inputName;

	public UILabel labelHint;

	public UILabel labelButtonPrice;

	public UIButton buttonForGold;

	public UIButton buttonForFree;

	private Action<string> onYes;

	private string currentCrewName;

	private int renamePrice;

	private UserCrew selectedCrew;

	public static void Show(UserCrew selectedCrew, Action<string> onYes = null)
	{
		GameObject go = Create<UIRoot, RenameCrewPopup>("GUI/popups/academy/RenameCrewPopup", Vector4.zero, true);
		RenameCrewPopup instance = go.GetComponent<RenameCrewPopup>();
		instance.currentCrewName = selectedCrew.GetName();
		instance.selectedCrew = selectedCrew;
		// The gold price comes from the TankRenameCost setting and is truncated to an int.
		instance.renamePrice = (int)Settings.Get<JSONObject>(Def.TankRenameCost).n;
		instance.onYes = onYes;
		instance.inputName.value = instance.currentCrewName;
		instance.Init(delegate
		{
			instance.UpdateButtonStateChangeName();
			instance.UpdateLabelStateChangeName();
		});
	}

	public void OnBtnClickRename()
	{
		// Without an onYes callback the click does nothing, and the popup also stays open.
		if (onYes != null)
		{
			onYes(inputName.value);
			Close();
		}
	}

	private void UpdateButtonStateChangeName()
	{
		// Exactly one button is visible: the free one until the crew has been renamed once, then
		// the gold one.
		bool canRenameForFree = !selectedCrew.IsRenamed();
		buttonForFree.gameObject.SetActive(canRenameForFree);
		buttonForGold.gameObject.SetActive(!canRenameForFree);
		labelButtonPrice.text = renamePrice.ToString();
	}

	private void UpdateLabelStateChangeName()
	{
		labelHint.text = string.Format(Localization.Get("nameChange.labelPriceInfo"), renamePrice);
	}

	public void OnChangeInputName()
	{
		// For example, retyping the current name or clearing the field disables both buttons, and
		// any other non-empty text enables them.
		bool nameChanged = !currentCrewName.Equals(inputName.value) && !string.IsNullOrEmpty(inputName.value);
		buttonForFree.isEnabled = nameChanged;
		buttonForGold.isEnabled = nameChanged;
	}
}
