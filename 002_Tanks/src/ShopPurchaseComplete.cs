/*
 * A popup that shows the result of a purchase or reward. Show creates it and stores it in a static
 * instance. Each Show helper calls Show, sets the title and usually the close callback through
 * that instance, then loads a renderer prefab from Resources. It adds that prefab under
 * prefabContainer, fills it and brings it forward. ShowOrderItems picks a tank-and-crew, tank or
 * crew view. The close button runs the callback before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;



public class ShopPurchaseComplete : UIMenu
{
    public GameObject prefabContainer;
    public UILabel titleLabel;
	/// <summary>
	/// The most recently created popup; each helper writes to it right after calling Show, so it
	/// always configures the popup it just opened.
	/// </summary>
	private static ShopPurchaseComplete instance;

    private Action onClose;
	
	public static ShopPurchaseComplete Show()
	{
		var go = Create<UIRoot, ShopPurchaseComplete>("GUI/popups/shop/ShopPurchaseComplete");
        instance = go.GetComponent<ShopPurchaseComplete>();
        // Init gets no data callback here; the static helpers fill the popup after Show returns.
        instance.Init();
		return instance;
	}

    public static void ShowCrew(UserCrew userCrew, string title = null, Action onClose = null)
    {       
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        // Crew and tank previews keep their prefab scale; most other helpers double it.
        var prefab = Resources.Load("GUI/popups/hangar/HangarCrew") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.GetComponent<HangarCrew>().SetCrew(userCrew, false, false, null);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }

    public static void ShowTank(HangarUnit unit, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var prefab = Resources.Load("GUI/popups/hangar/HangarTankRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.GetComponent<HangarTankRenderer>().SetTank(unit);
        // Hiding the status grid and disabling the collider turn the hangar tank renderer into a
        // static preview.
        child.GetComponent<HangarTankRenderer>().statusGrid.gameObject.SetActive(false);
        child.GetComponent<HangarTankRenderer>().collider.enabled = false;
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);

    }
    
    /// <summary>
    /// No close callback is set, so closing only closes the popup.
    /// </summary>
    public static void ShowGold(int amount, int bonusAmount, string title = null)
    {
        Show();
        instance.titleLabel.text = title;
        var prefab = Resources.Load("GUI/popups/shop/PurchasedBonusResourcesRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        // The bonus amount goes to the second renderer, both with the gold icon.
        child.GetComponent<PurchasedBonusResourceRenderer>().SetData(amount, bonusAmount, ItemType.Gold);   
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }

    public static void ShowResource(BonusType bonus, int amount, string title = null, Action onComplete = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onComplete;
        var prefab = Resources.Load("GUI/common/ItemRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        // The resource is identified by its bonus type alone; the item id passed is 0.
        child.GetComponent<ItemRenderer>().SetData(bonus, 0, amount);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }
    public static void ShowTankAndCrew(HangarUnit tank, UserCrew crew, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var prefab = Resources.Load("GUI/popups/shop/PurchasedCrewAndTankRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.GetComponent<PurchasedCrewAndTankRenderer>().SetData(tank, crew);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }
    
    public static void ShowPowerUp(int powerUp, int amount, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var prefab = Resources.Load("GUI/common/ItemRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        // The power-up id travels in the item slot of the renderer, tagged as a PowerUp bonus.
        child.GetComponent<ItemRenderer>().SetData(BonusType.PowerUp, powerUp, amount);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);

    }
    
    public static void ShowItem(int itemId, int count, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var prefab = Resources.Load("GUI/common/ItemRenderer") as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        child.GetComponent<ItemRenderer>().SetData(BonusType.Item, itemId, count);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);

    }

    public static void ShowItems(List<int> itemIds, List<int> count, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var bonuses = new List<Bonus>();
        // Ids and counts pair by index, so count must be at least as long as itemIds. Ids of 0 or
        // below are skipped: ids [5, 0, 7] with counts [1, 2, 3] give items 5 x1 and 7 x3.
        for (int i = 0; i < itemIds.Count; i++)
        {
            if (itemIds[i] > 0)
            {
                bonuses.Add(new Bonus() { type = BonusType.Item, num = count[i], item = itemIds[i] });
            }
        }

        var uri = "GUI/popups/items/renderers/ChestBonusesRenderer";
        var prefab = Resources.Load(uri) as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        child.GetComponent<ChestBonusesRenderer>().SetData(bonuses.ToArray());
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }

    public static void ShowCrews(List<UserCrew> crews, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;
        var bonuses = new List<Bonus>();
        for (int i = 0; i < crews.Count; i++)
        {
            // Each crew becomes one Crew bonus with quantity 1, keyed by its crewId.
            bonuses.Add(new Bonus(){type=BonusType.Crew, item=crews[i].crewId, num=1});
        }
        
        var uri = "GUI/popups/items/renderers/ChestBonusesRenderer";
        var prefab = Resources.Load(uri) as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.GetComponent<ChestBonusesRenderer>().SetData(bonuses.ToArray());
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }

    public static void ShowCampaignRewards(
      ServerDifficulty difficultyType,
      int moneyBonus,
      int expBonus,
      UserCrew crewBonus,
      int productionResult,
      int VIPmoney,
      int VIPparts,
      int VIPexp, int zoneResult, Action onComplete)
    {
        ShopPurchaseComplete.Show();
        ShopPurchaseComplete.instance.onClose = onComplete;
        // Only this helper sets a title color, (219, 161, 52) at full alpha, and it sets a fixed
        // localized title instead of a parameter.
        ShopPurchaseComplete.instance.titleLabel.color = new Color32(219, 161, 52, byte.MaxValue);
        ShopPurchaseComplete.instance.titleLabel.text = Localization.Get("campaignRewardAcceptMenu.title");
        var prefab = Resources.Load("GUI/popups/campaign/FinishedCampaignRewardRenderer") as GameObject;
        GameObject go = NGUITools.AddChild(ShopPurchaseComplete.instance.prefabContainer, prefab);
        go.transform.localScale = new Vector3(2f, 2f, 2f);
        // The renderer receives money, experience, crew and production, with 0 as its last
        // argument.
        go.GetComponent<FinishedCampaignRewardRenderer>().SetData(moneyBonus, expBonus, crewBonus, productionResult, 0);
        NGUIToolsExt.BringForwardInParent(ShopPurchaseComplete.instance.prefabContainer, go);
    }
    
    public static void ShowChestRewards(Bonus[] bonuses, string title = null, Action onClose = null)
    {
        Show();
        instance.titleLabel.text = title;
        instance.onClose = onClose;

        var uri = "GUI/popups/items/renderers/ChestBonusesRenderer";
        var prefab = Resources.Load(uri) as GameObject;
        var child = NGUITools.AddChild(instance.prefabContainer, prefab);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        // The bonus array is passed to the renderer unchanged.
        child.GetComponent<ChestBonusesRenderer>().SetData(bonuses);
        NGUIToolsExt.BringForwardInParent(instance.prefabContainer, child);
    }

    public static void ShowOrderItems(UserUnit userUnit, UserCrew userCrew, string title = null, Action onClose = null)
    {
        // A unit with a crew gives the combined view, and either one alone gives its own view. If
        // both are null, no popup is created and onClose is never called.
        if (userUnit != null && userCrew != null)
        {
            // UnitConvert turns the UserUnit into the HangarUnit that the tank renderers take.
            ShowTankAndCrew(Query.instance.UnitConvert(userUnit), userCrew, title, onClose);
        }
        else if (userUnit != null)
        {
            ShowTank(Query.instance.UnitConvert(userUnit), title, onClose);
        }
        else if (userCrew != null)
        {
            ShowCrew(userCrew, title, onClose);
        }
    }

    public void OnBtnClickClose()
    {
        // The callback runs before Close.
        if(onClose != null)
            onClose();
        Close();
    }
}
