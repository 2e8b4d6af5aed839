/*
 * Offers the player an extra building queue slot, bought either with gold or through a beginner
 * pack. The flag passed to Show decides which of the two buttons is visible. The gold purchase
 * goes through the query layer. Its result string is forwarded to the caller and also decides
 * whether the popup closes with a success message or stays open showing an error.
 */
using System;
using Tanks;
using UnityEngine;

public class BuildingAddWorkerPopup : UIMenu
{
    public GameObject btnAddByGoldContainer;
    public GameObject btnAddByPackContainer;
    public UILabel labelMaxWorkers;
    public UILabel labelPrice;
    public UIGrid grid;

    private Action<string> onBuy;

    private Action onBeginnerPackClick;

    public static BuildingAddWorkerPopup Show(bool addWorkerByGold, Action<string> onBuy = null, Action onBeginnerPackClick = null)
    {
        GameObject popupObject = UIMenu.Create<UIRoot, BuildingAddWorkerPopup>("GUI/popups/buildings/BuildingAddWorkerPopup", Vector4.zero, true);
        BuildingAddWorkerPopup popup = popupObject.GetComponent<BuildingAddWorkerPopup>();
        popup.onBuy = onBuy;
        popup.onBeginnerPackClick = onBeginnerPackClick;
        popup.Init(delegate
        {
            // SetData runs in the Init callback, so the buttons and labels are filled once Init
            // invokes it.
            popup.SetData(addWorkerByGold);
        });
        return popup;
    }

    private void SetData(bool addWorkerByGold)
    {
        btnAddByGoldContainer.SetActive(addWorkerByGold);
        btnAddByPackContainer.SetActive(!addWorkerByGold);
        // The grid is repositioned after the containers are toggled, so the layout uses only the
        // visible button.
        grid.Reposition();
        labelMaxWorkers.text = string.Format(Localization.Get("buildingAddWorkerPopup.labelMaxWorkers"), global::Query.instance.GetBuildingQueueLimit(), 3);
        // The configured queue price is read as a number and truncated to an int for display.
        labelPrice.text = string.Empty + (int)Settings.Get<JSONObject>(Def.QueueGold).n;
    }

    public void OnBtnClickBuy()
    {
        Debug.Log("OnBtnClickBuy!");
        global::Query.instance.BuyQueue(delegate(string result)
        {
            // onBuy gets the result whether the purchase failed or succeeded.
            if (onBuy != null)
            {
                onBuy(result);
            }

            // A non-empty result is a localization key for the error; the popup stays open so the
            // player can try again or cancel.
            if (!string.IsNullOrEmpty(result))
            {
                DialogScreen.ShowInfo(Localization.Get(result), null, null, null, null);
                return;
            }
            Close();
            FastPopup.Show(Localization.Get("BUY_OK"), string.Empty);
        });
    }

    public void OnBtnClickBuyByPack()
    {
        Debug.Log("OnBtnClickBuyByPack!");
        // Runs the pack callback through ProcessAction, then closes whatever it did.
        ProcessAction(onBeginnerPackClick);
        Close();
    }

    public void OnBtnClickCancel()
    {
        Debug.Log("OnBtnClickCancel!");
        Close();
    }
}
