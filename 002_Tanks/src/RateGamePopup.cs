/*
 * Shows a five-star rating popup. Awake binds each star's click to its 1-based position, and
 * OnStarClick fills stars up to that position and shows the matching quality text. The confirm
 * button passes the chosen count to the feedback popup and closes this one.
 */
using UnityEngine;
public class RateGamePopup : UIMenu
{
    const int STAR_COUNT = 5;

    public UIGrid starGrid;
    public UILabel qualityLabel;

    int starCount = 1;

    private void Awake()
    {
        int starNum = 1;
        foreach(Transform star in starGrid.GetChildList())
        {
            // A fresh copy for each iteration, so each star's handler captures its own number
            // instead of the loop counter's final value.
            int localIndex = starNum;
            UIEventListener.Get(star.gameObject).onClick += (GameObject go) => { OnStarClick(localIndex); };
            starNum++;
        }
    }

    public static void Show()
    {
        var newObj = Create<UIRoot, RateGamePopup>("GUI/popups/rate/RateGamePopup", Vector4.zero, false);
        var rateGamePopup = newObj.GetComponent<RateGamePopup>();
        // The popup opens with all five stars selected.
        rateGamePopup.Init(() => rateGamePopup.OnStarClick(STAR_COUNT));
    }

    protected override void AfterCreate()
    {
    }

    public void OnStarClick(int num)
    {
        for(int i = 0; i < STAR_COUNT; i++)
        {
            starGrid.GetChild(i).GetComponent<UISprite>().spriteName = i >= num ? "empty" : "rank7";
        }
        qualityLabel.text = Localization.Get("gameQuality" + num);
        starCount = num; 
    }

    public void OnButtonClick()
    {
        SendFeedbackPopup.Show(starCount);
        Close();
    }
}
