using System.Linq;
using Tanks;
using UnityEngine;

public class SendFeedbackPopup : UIMenu
{
    const int STAR_COUNT = 5;

    public UIGrid starGrid;
    public UIInput title;
    public UIInput content;

    private int starCount;

    public static void Show(int starCount)
    {
        ((TopMenu)FindObjectOfType(typeof(TopMenu))).Show(false, false, true, true);
        GameObject go = Create<UIRoot, SendFeedbackPopup>("GUI/popups/rate/SendFeedbackPopup", Vector4.zero);
        SendFeedbackPopup menu = go.GetComponent<SendFeedbackPopup>();
        menu.starCount = starCount;

        for(int i = 0; i < STAR_COUNT; i++)
        {
            menu.starGrid.GetChild(i).GetComponent<UISprite>().spriteName = i >= starCount ? "empty" : "rank7";
        }
        menu.Init();
    }

    public void OnButtonClick()
    {
        ActionScreen.Show(Localization.Get("WAIT"));
        Query.instance.SendFeedback(title.value, 
            content.value, 
            starCount, 
            null, 
            OnComplete, 
            OnError,
            OnFail);
    }

    private void OnComplete(RequestResult result)
    {
        ActionScreen.Hide();
        Bonus[] bonuses = JsonHelper.JsonTo<Bonus[]>(result.Data);
        foreach(Bonus bonus in bonuses)
        {
            ItemService.Instance.AddItem(Query.instance.CurrentUser.id, bonus.id, bonus.item, bonus.num);
        }

        ShopPurchaseComplete.ShowItems(bonuses.Select(bonus => (bonus.item)).ToList(), bonuses.Select(bonus => (bonus.num)).ToList(), null,
            () =>
            {
                if (starCount >= 4)
                {
                    #if UNITY_ANDROID
                    var popup = AndroidRateUsPopUp.Create("Rate Us", Localization.Get("GAME_SETTINGS_RATETEXT"), Tanks.Heap.LINK_RATE_US_ANDROID);
                    popup.ActionComplete += onRatePopUpClose;
                    #endif
                }
            });
        Close();
    }

#if UNITY_ANDROID
    void onRatePopUpClose(AndroidDialogResult result)
    {
        switch (result)
        {
            case AndroidDialogResult.RATED:
                Debug.Log("Rate button pressed");
                break;
            case AndroidDialogResult.REMIND:
                Debug.Log("Remind button pressed");
                break;
            case AndroidDialogResult.DECLINED:
                Debug.Log("Decline button pressed");
                break;
        }


    }
#endif

    private void OnError(RequestResult result)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
    }

    private void OnFail(string result)
    {
        ActionScreen.Hide();
        DialogScreen.ShowInfo(Localization.Get(result));
    }
}
