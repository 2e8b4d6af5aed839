/*
 * Confirmation popup for joining a clan. Show fills in the clan name and price and picks the free
 * or paid button. OnBtnClickJoin only runs the caller's action and closes, sending no request
 * itself.
 */
using System;
using Facebook.MiniJSON;
using UnityEngine;

public class ClanJoinMenu : UIMenu
{
    public UILabel labelName;
    public UILabel labelPrice;
    public GameObject btnJoinFree;
    public GameObject btnJoinPaid;
    private Action onJoin;

    public static void Show(int joinPrice, string clanName, Action onJoin = null)
    {
        var menu = Create<UIRoot, ClanJoinMenu>("GUI/popups/clan/ClanJoinMenu");
        var instance = menu.GetComponent<ClanJoinMenu>();
        instance.labelName.text = clanName;
        instance.labelPrice.text = string.Format("{0}", joinPrice);
        // A price of 0 or below, such as -1 for an Open clan, shows the free button.
        instance.btnJoinFree.SetActive(joinPrice <= 0);
        instance.btnJoinPaid.SetActive(joinPrice > 0);
        instance.onJoin = onJoin;
        instance.Init();
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }

    public void OnBtnClickJoin()
    {
        Debug.Log("OnBtnClickJoin!");
        ProcessAction(onJoin);
        Close();
    }
}
