/*
 * Shows the daily airfield reward after the server has claimed it, and asks the player whether
 * they want reminders. Show sends the claim request for the reward tied to a level. Only after the
 * claim succeeds does it build the popup and pass the returned handler results to SetData. SetData
 * picks between an OK button and yes/no buttons using a PlayerPrefs counter and a push setting. It
 * then sends each result to the handler registered for its type, which for chests lays out the
 * rewarded items. The yes and no buttons update the counter that SetData reads the next time.
 */
using System;
using System.Collections.Generic;
using Tanks;
using Utility;
using UnityEngine;

public class AirfieldPopup : UIMenu
{
    /// <summary>
    /// Number of times the player can press No before the popup stops offering the yes/no reminder
    /// choice.
    /// </summary>
    private const int TIMES_TO_ASK = 5;
    public UILabel timeLabel;
    public UIGrid itemGrid;
    public UISprite okButton;
    public UISprite yesButton;
    public UISprite noButton;
    public GameObject itemPrefab;
    /// <summary>
    /// Maps the type of each item-use handler to the method that shows its result; a result type
    /// with no entry here is skipped.
    /// </summary>
    private Dictionary<Type, Action<object>> itemAfterUserHandlers = new Dictionary<Type, Action<object>>();
    private int level;
    private Action onUpdate;

    private void Awake()
    {
        // Only chest results have a handler, so other result types from the claim are not shown.
        this.itemAfterUserHandlers.Add(typeof(ChestOnUseItemHandler), this.OnUseChest);
    }

    public static void Show(int level, Action onUpdate)
    {
        int dailyRewardIndex = Query.instance.CurrentUser.dailyRewardIndex;
        double dailyRewardTime = Query.instance.CurrentUser.dailyRewardTime;
        // The level indexes the configured reward list to pick which bonus to claim.
        int bonusId = Query.instance.dailyRewardSettings.rewards[level];
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        Action<ItemUseRequestResult, Dictionary<Type, object>> onClaimed = delegate(ItemUseRequestResult result, Dictionary<Type, object> objects)
        {
            ActionScreen.Hide();
            // The popup is created only inside the success callback, so a failed claim shows an
            // error dialog and no popup.
            GameObject popup = UIMenu.Create<UIRoot, AirfieldPopup>("GUI/popups/buildings/AirfieldRewardPopup", Vector4.zero, true);
            AirfieldPopup instance = popup.GetComponent<AirfieldPopup>();
            instance.level = level;
            instance.onUpdate = onUpdate;
            // SetData runs in the Init callback, so the labels and grid are filled once Init
            // invokes it.
            instance.Init(delegate
            {
                instance.SetData(objects);
            });
        };

        Action<RequestResult> onError = OnError;

        ItemService.Instance.ClaimDailyReward(Query.instance.CurrentUser, bonusId, null, onClaimed, onError);
    }

    private void SetData(Dictionary<Type, object> objects)
    {
        if (global::Query.instance.dailyRewardSettings == null)
        {
            return;
        }
        // Clamps the reward index to 7 so timeMs is read at index 7 or lower; an index of 9 still
        // reads timeMs[7].
        int index = (global::Query.instance.CurrentUser.dailyRewardIndex <= 7) ? global::Query.instance.CurrentUser.dailyRewardIndex : 7;
        // The OK-only layout is used once No has been pressed five times, or when push setting
        // slot 2 is already 1. A count of 0 to 4 with the setting off shows yes/no.
        if (PlayerPrefs.GetInt("airfield.pushCount", 0) >= TIMES_TO_ASK || Heap.pushSettings[2] == 1)
        {
            // Divides by 1000 to turn the configured milliseconds into seconds before formatting.
            this.timeLabel.text = string.Format(Localization.Get("airfieldPopup.nextReward"), TimeUtility.FormatTimeShort(global::Query.instance.dailyRewardSettings.timeMs[index] / 1000));
            this.okButton.gameObject.SetActive(true);
            this.yesButton.gameObject.SetActive(false);
            this.noButton.gameObject.SetActive(false);
        }
        else
        {
            this.timeLabel.text = string.Format(Localization.Get("airfieldPopup.remind"), TimeUtility.FormatTimeShort(global::Query.instance.dailyRewardSettings.timeMs[index] / 1000));
            this.okButton.gameObject.SetActive(false);
            this.yesButton.gameObject.SetActive(true);
            this.noButton.gameObject.SetActive(true);
        }
        this.ProcessItemAfterUserHandlers(objects);
    }

    private void ProcessItemAfterUserHandlers(Dictionary<Type, object> handlersResult)
    {
        using (Dictionary<Type, object>.Enumerator enumerator = handlersResult.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<Type, object> handlerResult = enumerator.Current;
                Action<object> value;
                if (!itemAfterUserHandlers.TryGetValue(handlerResult.Key, out value))
                {
                    continue;
                }
                object handlerData = handlerResult.Value;
                // Each matched handler runs through ProcessAction, which receives that handler's
                // own data.
                ProcessAction(delegate
                {
                    value.Invoke(handlerData);
                });
            }
        }
    }

    private void OnUseChest(object data)
    {
        Bonus[] bonuses = (Bonus[])data;
        // Sends the reward index minus one to analytics, together with the level that was claimed.
        AnaliticsManager.ResDailyReward(bonuses, global::Query.instance.CurrentUser.dailyRewardIndex - 1, level);
        foreach (Bonus bonus in bonuses)
        {
            GameObject itemObject = NGUITools.AddChild(itemGrid.gameObject, itemPrefab);
            // Each reward item is shown at twice its prefab scale.
            itemObject.transform.localScale = new Vector3(2f, 2f, 2f);
            NGUIToolsExt.BringForwardInParent(itemGrid.gameObject, itemObject);
            itemObject.GetComponent<ItemRenderer>().SetData(bonus.type, bonus.item, bonus.num, null);
        }
        // Repositions the grid once, after all items are added, so the layout includes every
        // bonus.
        itemGrid.Reposition();
    }

    public void OnOkClick()
    {
        onUpdate.Invoke();
        Close();
    }

    public void OnNoClick()
    {
        // Increments the No counter that SetData compares with TIMES_TO_ASK.
        PlayerPrefs.SetInt("airfield.pushCount", PlayerPrefs.GetInt("airfield.pushCount", 0) + 1);
        onUpdate.Invoke();
        Close();
    }

    public void OnYesClick()
    {
        // A count of -1 stays below the limit, so from here SetData chooses its layout by the push
        // setting set on the next line.
        PlayerPrefs.SetInt("airfield.pushCount", -1);
        Heap.pushSettings[2] = 1;
        // The settings save runs asynchronously; onUpdate and Close below run at once without
        // waiting for it, and a failure shows only an error dialog.
        UserService.Instance.SaveSettings(Heap.pushSettings, delegate
        {
            ActionScreen.Hide();
        }, delegate(RequestResult errorResult)
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey), null, null, null, null);
        });
        onUpdate.Invoke();
        Close();
    }

    private static void OnError(RequestResult error)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(error.ErrorKey), null, null, null, null);
    }

}
