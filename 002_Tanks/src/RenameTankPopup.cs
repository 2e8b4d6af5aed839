/*
 * Lets the user edit a tank's name, starting from the current one, and hands the result to onYes.
 * While IsRenamed is false the free button shows. After that the gold button takes its place,
 * labelled with the rename cost from settings.
 */
using UnityEngine;
using Tanks;

public class RenameTankPopup : UIMenu
{
	public UIInput inputName;
	public UILabel labelHint;
	public UILabel labelButtonPrice;
	public UIButton buttonForGold;
	public UIButton buttonForFree;

	private System.Action<string> onYes;
	private string currentTankName;
	private int renamePrice;
	private HangarUnit selectedTank;
	
	public static void Show(HangarUnit selectedTank, System.Action<string> onYes = null)
	{
		GameObject winObj = Create<UIRoot, RenameTankPopup>(
			"GUI/popups/hangar/RenameTankPopup",
			Vector4.zero);
		RenameTankPopup instance = winObj.GetComponent<RenameTankPopup>();
		instance.currentTankName = selectedTank.GetName();
		instance.selectedTank = selectedTank;
		instance.renamePrice = (int)Settings.Get<JSONObject>(Def.TankRenameCost).n;
		instance.onYes = onYes;
        instance.inputName.value = instance.currentTankName;
        instance.Init(()=>{
            instance.UpdateButtonStateChangeName();
            instance.UpdateLabelStateChangeName();
        });
    }
	
	/// <summary>
	/// Without an onYes callback the click does nothing and the popup stays open.
	/// </summary>
	public void OnBtnClickRename()
	{
		if(onYes != null)
		{
			onYes(inputName.value);
			Close();
		}
	}
	
	private void UpdateButtonStateChangeName()
	{
		bool isChangeNameFree = !selectedTank.IsRenamed();
		buttonForFree.gameObject.SetActive(isChangeNameFree);
		buttonForGold.gameObject.SetActive(!isChangeNameFree);
		labelButtonPrice.text = renamePrice.ToString();
	}
	
	private void UpdateLabelStateChangeName()
	{
		labelHint.text = string.Format(Localization.Get("nameChange.labelPriceInfo") ,renamePrice);
	}

	/// <summary>
	/// Both buttons are enabled only when the input is non-empty and differs from the current name.
	/// </summary>
	public void OnChangeInputName()
	{
		bool enabled = !currentTankName.Equals(inputName.value) && !string.IsNullOrEmpty(inputName.value);
		buttonForFree.isEnabled = enabled;
		buttonForGold.isEnabled = enabled;
	}
}
