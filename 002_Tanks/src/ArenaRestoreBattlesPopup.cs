/*
 * Offers to buy back tournament battle attempts. It shows the maximum attempt count and the price
 * from Settings, and sends the purchase through ArenaService. Only a successful purchase invokes
 * the caller's callback (ArenaPopup passes UpdateBattles) and closes the popup; an error shows a
 * dialog and leaves the popup open.
 */
using System;
using Tanks;
using UnityEngine;

/// <summary>
/// Попап восстановления боёв в Турнире
/// </summary>
public class ArenaRestoreBattlesPopup : UIMenu
{
    private int maxBattles;
    private int resetCost;
    private Action callback;
    public UILabel battlePointsLabel;
    public UILabel costLabel;

    public static void Show(Action callback)
    {
        GameObject go = Create<UIRoot, ArenaRestoreBattlesPopup>("GUI/popups/arena/ArenaRestoreBattlesPopup", Vector4.zero, true);
        var instance = go.GetComponent<ArenaRestoreBattlesPopup>();
        // Init receives SetData as a delegate, so the callback is stored through Init.
        instance.Init(() => instance.SetData(callback));
    }

    public void SetData(Action callback)
    {
        this.callback = callback;
        maxBattles = (int) Settings.Get<JSONObject>(Def.BattleMaxAttempts).n;
        resetCost = (int) Settings.Get<JSONObject>(Def.BattleAttemptsCost).n;
        // The label shows the full maximum, not the number of used battles.
        battlePointsLabel.text = string.Format(Localization.Get("ratingMenu.availBattles"), maxBattles);
        costLabel.text = resetCost.ToString();
    }

    public void OnButtonClick()
    {
        ArenaService.Instance.BuyBattleAttempts(null, OnSuccess, OnError);
    }

    private void OnError(RequestResult rr)
    {
        DialogScreen.ShowInfo(Localization.Get(rr.ErrorKey), null, null, null, null);
    }

    private void OnSuccess(RequestResult rr)
    {
        if (callback != null)
        {
            // The callback may be null; it runs before Close.
            callback.Invoke();
        }
        Close();
    }
}
