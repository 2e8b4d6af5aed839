/*
 * Builds the grid of gold donation packs from two parallel arrays, tracks which pack is selected
 * and sends the donation. selectedPackIndex stays -1 until a pack is clicked. CheckButton swaps
 * the inactive and active donate buttons based on that index and on whether the clan is at its max
 * level. A successful donation refreshes the buttons and then calls onDonate.
 */
using UnityEngine;

public class ClanProfileDonateContainerRenderer : MonoBehaviour
{
	public GameObject investPackPrefab;

	public UIGrid packsGrid;

	public UIWidget inactiveButton;

	public UIButton activeButton;

	public UILabel inactiveButtonLabel;

	private System.Action onDonate;

	private Clan clan;

	private int selectedPackIndex = -1;

	public void SetData(Clan clan, System.Action onDonate)
	{
		this.clan = clan;
		this.onDonate = onDonate;
		UIUtility.ClearUIGridOrTable(packsGrid.transform);
		int[] clanDonateGoldPacks = Query.instance.ClanDonateGoldPacks;
		double[] clanDonateGoldPacksMult = Query.instance.ClanDonateGoldPacksMult;
		if (clanDonateGoldPacks == null)
		{
			return;
		}
		for (int i = 0; i < clanDonateGoldPacks.Length; i++)
		{
			// The index is copied on each iteration so each click closure keeps its own value;
			// capturing i directly would give every closure the final loop value.
			int packValueIndex = i;
			int packValue = clanDonateGoldPacks[i];
			// The multiplier array is read with the same index, so it must be at least as long as
			// the packs array.
			double packValueMult = clanDonateGoldPacksMult[i];
			GameObject packRendererObject = NGUITools.AddChild(packsGrid.gameObject, investPackPrefab);
			packRendererObject.GetComponent<ClanProfileClanDonateRenderer>().SetData(i, packValue, packValueMult, delegate
			{
				GameObject packObject;
				if (selectedPackIndex != -1)
				{
					// Grid children are looked up by pack index, which relies on child order
					// matching the order the packs were added.
					packObject = packsGrid.transform.GetChild(selectedPackIndex).gameObject;
					packObject.GetComponent<ClanProfileClanDonateRenderer>().SetSelected(false);
				}
				selectedPackIndex = packValueIndex;
				packObject = packsGrid.transform.GetChild(selectedPackIndex).gameObject;
				packObject.GetComponent<ClanProfileClanDonateRenderer>().SetSelected(true);
				CheckButton();
			});
		}
		packsGrid.Reposition();
		UpdateData();
	}

	public void UpdateData()
	{
		CheckButton();
	}

	private void CheckButton()
	{
		bool isMaxLevel = ClanService.Instance.IsMaxLevel(clan.level);
		inactiveButtonLabel.text = Localization.Get((!isMaxLevel) ? "clanProfileMenu.btnDonate" : "clanProfileMenu.maxLevel");
		// At max level the inactive button shows the max-level text even if a pack is selected.
		inactiveButton.gameObject.SetActive(isMaxLevel || selectedPackIndex == -1);
		activeButton.gameObject.SetActive(!isMaxLevel && selectedPackIndex != -1);
	}

	public void OnBtnClickDonate()
	{
		Debug.Log("OnBtnClickDonate!");
		ActionScreen.Show(Localization.Get("WAIT"));
		ClanService.Instance.AddClanTreasury(selectedPackIndex, null, delegate(RequestResult result)
		{
			ActionScreen.Hide();
			FastPopup.Show(Localization.Get("clanProfileMenu.donationMade"));
			UpdateData();
			onDonate();
		}, delegate(RequestResult error)
		{
			OnRequestError(error, null);
		}, delegate(string failMessage)
		{
			OnRequestFail(failMessage, null);
		});
	}

	private static void OnRequestError(RequestResult requestResult, UILoadingBlock uiLoadingBlock)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(requestResult.ErrorKey));
	}

	private static void OnRequestFail(string failMessage, UILoadingBlock uiLoadingBlock)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(failMessage));
	}
}
