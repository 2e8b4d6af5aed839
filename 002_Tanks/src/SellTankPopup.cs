/*
 * Shows the parts, money and gold returned for selling a hangar tank and sends the sale. Awake
 * builds one item renderer per container, Show stores the tank and callback, and SetData fills the
 * renderers. OnSellClick refuses tanks in the battle squad; otherwise it calls ResearchService,
 * and on success the callback runs and the popup closes.
 */
using UnityEngine;
using Tanks;

public class SellTankPopup : UIMenu
{
	public GameObject itemRendererPrefab;
	public UIWidget partsContainer;
	public UIWidget moneyContainer;
	public UIWidget goldContainer;
	public UIGrid grid;
	
	private ItemRenderer partsItemRenderer;
	private ItemRenderer moneyItemRenderer;
	private ItemRenderer goldItemRenderer;
	
	private HangarUnit tank;
	private System.Action callback;
	
	public void Awake()
	{
		GameObject rendererGo = NGUITools.AddChild(partsContainer.gameObject, itemRendererPrefab);
		partsItemRenderer = rendererGo.GetComponent<ItemRenderer>();
		NGUIToolsExt.BringForwardInParent(partsContainer.gameObject, partsItemRenderer.gameObject);
		// Disables the renderer's collider so the icon takes no clicks.
		rendererGo.GetComponent<BoxCollider>().enabled = false;
		
		rendererGo = NGUITools.AddChild(moneyContainer.gameObject, itemRendererPrefab);
		moneyItemRenderer = rendererGo.GetComponent<ItemRenderer>();
		NGUIToolsExt.BringForwardInParent(moneyContainer.gameObject, moneyItemRenderer.gameObject);
		rendererGo.GetComponent<BoxCollider>().enabled = false;
		
		rendererGo = NGUITools.AddChild(goldContainer.gameObject, itemRendererPrefab);
		goldItemRenderer = rendererGo.GetComponent<ItemRenderer>();
		NGUIToolsExt.BringForwardInParent(goldContainer.gameObject, goldItemRenderer.gameObject);
		rendererGo.GetComponent<BoxCollider>().enabled = false;
	}
	
	public static void Show(HangarUnit selectedTank, System.Action callback)
	{
		GameObject winObj = Create<UIRoot, SellTankPopup>("GUI/popups/hangar/SellTankPopup", Vector4.zero);
		SellTankPopup instance = winObj.GetComponent<SellTankPopup>();
		instance.tank = selectedTank;
		instance.callback = callback;
		instance.Init(instance.SetData);
	}
	
	public void SetData()
	{
		double sellPrice= Settings.Get<JSONObject>(Def.SellTankPrice).n;
		// Each refund is the unit's cost times the sell factor, rounded up, so a factor of 0.5 on
		// 3 parts gives Ceiling(1.5) = 2. A container is hidden when the unit's base cost in that
		// resource is zero or less.
		partsItemRenderer.SetData(BonusType.Parts, 0, (int)System.Math.Ceiling(tank.unit.parts*sellPrice));
		partsContainer.gameObject.SetActive(tank.unit.parts > 0);
		moneyItemRenderer.SetData(BonusType.Money, 0, (int)System.Math.Ceiling(tank.unit.money*sellPrice));
		moneyContainer.gameObject.SetActive(tank.unit.money > 0);
		goldItemRenderer.SetData(BonusType.Gold, 0, (int)System.Math.Ceiling(tank.unit.gold*sellPrice));
		goldContainer.gameObject.SetActive(tank.unit.gold > 0);
		grid.Reposition();
	}

	public void OnSellClick()
	{
		// A tank in the battle squad cannot be sold. The dialog's action opens the rating menu and
		// closes this popup.
		if (Query.instance.CurrentUser.battleSquad.Contains(tank.id))
		{
			DialogScreen.Show(Localization.Get("storageMenu.labelCantSellRatingDefenderTank"), Localization.Get("ACTION"), () =>
			{
				ProcessAction(MainScreen.instance.ShowRatingMenu);
				Close();
			});
			return;
		}
		
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		ResearchService.Instance.SellTank(tank, null, OnSuccess, OnError);
	}

	private void OnSuccess()
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get("SUCCESS"));
		ProcessAction(callback);
		Close();
	}

	/// <summary>
	/// On failure the popup is not closed, so it stays on screen after the error dialog.
	/// </summary>
	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}
}
