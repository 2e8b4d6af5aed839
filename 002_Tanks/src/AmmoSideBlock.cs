/*
 * Lets the player choose how many shells of one type a hangar tank should carry, then prices and
 * submits the choice. SetData records the shell, tank and callback and seeds the count, then
 * UpdateAmmo redraws; the plus and minus handlers change the count and redraw. GetShellFullCost
 * serves both the display and AmmoConfirmPressed, which sends the count and cost to AssignAmmo.
 * SetData with a non-null tank must come first, because the other methods read selectedTank.
 */
using System;
using Tanks;
using UnityEngine;

public class AmmoSideBlock : MonoBehaviour
{
	public ProgressBar progress;

	public UILabel currentMaxCountLabel;
	public UILabel storageCountLabel;
	public UILabel packAmountLabel;

	public UISprite currencyIcon;
	public UILabel packPrice;

	public UIButton plusButton;
	public UILabel countLabel;
	public UIButton minusButton;

	public UIButton buyButton;
	public UIButton loadButton;

	public UISprite buttonCurrencyIcon;
	public UILabel buttonCostLabel;

	public Action<string> callback;

	private HangarUnit selectedTank;
	private ShellShop selectedShellConfig;
	/// <summary>
	/// Target shell count; the plus and minus handlers keep it between 0 and the tank's ammoSize.
	/// </summary>
	private int currentShellCount;

	public void SetData(ShellShop shell, HangarUnit selectedTank, Action<string> callback)
	{
		this.callback = callback;
		this.selectedTank = selectedTank;
		selectedShellConfig = shell;

		if (selectedTank == null)
		{
			return;
		}

		// Loaded shells only seed the count when they are this shell type; any other type starts
		// the count at zero.
		if (selectedTank.shell_type == null || (selectedTank.shell_type.id != selectedShellConfig.id))
		{
			currentShellCount = 0;
		}
		else
		{
			currentShellCount = selectedTank.shell_num;
		}
		UpdateAmmo();
	}

	private void UpdateAmmo()
	{
		countLabel.text = currentShellCount.ToString();

		currentMaxCountLabel.text = "" + currentShellCount + "/" + selectedTank.unit.ammoSize;
		progress.UpdateProgress((float)currentShellCount / (float)selectedTank.unit.ammoSize);

		UserShell userShell = Query.instance.GetUserShell(selectedShellConfig.id);
		storageCountLabel.text = userShell == null ? "0" : userShell.num.ToString();

		// Shells of this type already in the tank count as available too. Example: 4 in storage, 6
		// loaded and a target of 12 give 10 available, so the buy button shows instead of the load
		// button.
		int availableShellCount = userShell != null ? userShell.num : 0;
		if (selectedShellConfig != null && selectedTank.shell_type != null && (selectedTank.shell_type.id == selectedShellConfig.id))
		{
			availableShellCount += selectedTank.shell_num;
		}

		bool notEnough = currentShellCount > availableShellCount;
		buyButton.gameObject.SetActive(notEnough);
		loadButton.gameObject.SetActive(!notEnough);

		bool cashNeeded = false;
		float fullCost;
		float costPerPack;
		int clipsize = selectedTank.unit.clipsize;
		GetShellFullCost(clipsize, availableShellCount, out fullCost, out costPerPack, ref cashNeeded);

		string spriteName = cashNeeded ? "gold" : "money";
		currencyIcon.spriteName = spriteName;
		buttonCurrencyIcon.spriteName = spriteName;

		packAmountLabel.text = string.Format(Localization.Get("ammoDetails.PricePerPack"), clipsize);
		packPrice.text = costPerPack.ToString();

		buttonCostLabel.text = "" + Math.Round(fullCost);

		minusButton.isEnabled = (selectedShellConfig != null && currentShellCount > 0);
		plusButton.isEnabled = (selectedShellConfig != null && currentShellCount < selectedTank.unit.ammoSize);
	}

	public void AmmoPlusPressed()
	{
		// Steps by one clip, and clamping makes the last step partial: with clip 5 and ammoSize
		// 12, a count of 10 goes to 12.
		currentShellCount = Mathf.Clamp(currentShellCount + selectedTank.unit.clipsize, 0, selectedTank.unit.ammoSize);
		UpdateAmmo();
	}

	public void AmmoMinusPressed()
	{
		currentShellCount = Mathf.Clamp(currentShellCount - selectedTank.unit.clipsize, 0, selectedTank.unit.ammoSize);
		UpdateAmmo();
	}

	/// <summary>
	/// Charges gold when the config has a gold price and money otherwise. Missing shells round up
	/// to whole clips: with clip 5 and 7 missing, 7 % 5 = 2, so 3 more are added and 10 shells are
	/// charged. gold is written only when a config exists, so callers start it at false.
	/// </summary>
	private void GetShellFullCost(int clipSize, int shellsAvailable, out float fullCost, out float costPerPack, ref bool gold)
	{
		fullCost = 0;
		costPerPack = 0;

		if (selectedShellConfig != null)
		{
			gold = (selectedShellConfig.gold > 0);
			float costPerShell = !gold ? selectedShellConfig.money : selectedShellConfig.gold;
			costPerPack = costPerShell * clipSize;
			int missingShells = Math.Max(0, currentShellCount - shellsAvailable);

			int packsToBuy = (missingShells % clipSize) > 0 ? (clipSize - missingShells % clipSize) : 0; 
			fullCost = (missingShells + packsToBuy) * costPerShell;
		}
	}

	public void AmmoConfirmPressed()
	{
		if ((selectedShellConfig == null) || (selectedTank == null))
		{
			return;
		}

		UserShell userShell = Query.instance.GetUserShell(selectedShellConfig.id);
		int availableShellCount = userShell != null ? userShell.num : 0;
		if (selectedShellConfig != null && selectedTank.shell_type != null && (selectedTank.shell_type.id == selectedShellConfig.id))
		{
			availableShellCount += selectedTank.shell_num;
		}

		bool gold = false;
		float fullCost;
		float costPerPack;
		GetShellFullCost(selectedTank.unit.clipsize, availableShellCount, out fullCost, out costPerPack, ref gold);
		// The truncated cost goes in the gold slot or the money slot depending on the currency,
		// with zero in the other, and the full target count is sent rather than the difference.
		Query.instance.AssignAmmo (selectedShellConfig, 
			gold ? (int)fullCost : 0, 
			gold ? 0 : (int)fullCost, 
			selectedTank.id, 
			selectedShellConfig.id, 
			currentShellCount, 
			0, 
			callback);
	}
}
