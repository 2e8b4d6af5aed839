/*
 * Renders a researchable tank cell. UpdateData reads the total research time from the unit's
 * requirements, picks one of three containers by research state, greys out locked tanks and fills
 * the labels. UpdateProgress shows the remaining time and the progress bar, and Update refreshes
 * it every half second.
 */
using System;
using UnityEngine;

public class ResearchTankRenderer : ResearchTankBase
{
    /// <summary>
    /// Seconds between progress refreshes in Update.
    /// </summary>
    private const float fxUpdateFrequency = 0.5f;

    public UIWidget normalContainer;
    public UIWidget lockedContainer;
    public UIWidget researchedContainer;

    public UISprite lackComponentsIcon;

    public UILabel nameLabel;
    public UILabel powerLabel;
    public UILabel tierLabel;
    public UIProgressBar progress;
    public UILabel timeLabel;
    public UISprite powerIcon;

    public UITexture tankIcon;

    /// <summary>
    /// Value of the Time requirement. It keeps its previous value when the requirements contain
    /// none, and a value of 0 skips the bar update.
    /// </summary>
    private float totalResearchTime = 0;
    private float fxUpdateTime = 0;

    #region IResearchElement implementation
    public override void SetData(Tanks.DefaultUnit tank, UserResearch research, Action<UserResearch> onClick)
    {
        base.SetData(tank, research, onClick);

        UpdateData();
    }
    #endregion

    public void UpdateData()
    {
        if (tank == null || research == null) { return;}

        System.Collections.Generic.List<Tanks.Bonus> requirements = EvolveService.Instance.GetRequirements(Query.instance.GetDefaultUnit(research.unitId));
        // Only the first Time bonus is used.
        foreach (Tanks.Bonus item in requirements)
        {
            if (item.type == Tanks.BonusType.Time)
            {
                totalResearchTime = item.num;
                break;
            }
        }

        ResearchState state = ResearchService.Instance.GetState(research);

        // Available shows the normal container, None shows the locked one, and Researching or
        // Researched show the researched one.
        normalContainer.gameObject.SetActive(state == ResearchState.Available);
        lockedContainer.gameObject.SetActive(state == ResearchState.None);
        researchedContainer.gameObject.SetActive(state == ResearchState.Researching || state == ResearchState.Researched);
        
        tankIcon.mainTexture = DLCManager.GetData<Texture>(tank.GetIcon());
        tankIcon.alpha = state == ResearchState.None ? 0.5f : 1f;

        // Every state except None uses the dark label colour; None uses a lighter grey.
        nameLabel.color = state != ResearchState.None ? new Color32 (56, 59, 42, 255) : new Color32 (99, 107, 104, 255);
        powerLabel.color = state != ResearchState.None ? new Color32 (56, 59, 42, 255) : new Color32 (99, 107, 104, 255);
        tierLabel.color = state != ResearchState.None ? new Color32 (56, 59, 42, 255) : new Color32 (99, 107, 104, 255);
        powerIcon.color = state != ResearchState.None ? new Color32 (56, 59, 42, 255) : new Color32 (99, 107, 104, 255);

        nameLabel.text = Localization.Get(tank.GetLocaleName());
        powerLabel.text = tank.power.ToString ();
        tierLabel.text = tank.tier.ToString ();

        UpdateProgress();
    }

    private void UpdateProgress()
    {
        double timeLeft = ResearchService.Instance.GetResearchTimeLeft(research);
        if (timeLeft > 0)
        {
            timeLabel.text = Utility.TimeUtility.FormatTimeShort(timeLeft / 1000);
            // With no known total time, only the time label is updated and the bar keeps its
            // current visibility.
            if (totalResearchTime == 0) { return; }
     
            // timeLeft is divided by 1000 for the label and by 60000 for the ratio; for example,
            // timeLeft 600000 with totalResearchTime 40 gives 1 - 10/40 = 0.75.
            progress.value = 1 - (float)(timeLeft / 60000) / totalResearchTime;
        }
        // The bar is hidden once no time is left.
        progress.gameObject.SetActive(timeLeft > 0);
    }

    public void Update()
    {
        fxUpdateTime += Time.deltaTime;

        if (fxUpdateTime >= fxUpdateFrequency)
        {
            // Subtracting instead of resetting carries leftover time into the next interval,
            // keeping the half-second cadence.
            fxUpdateTime -= fxUpdateFrequency;

            UpdateProgress();
        }
    }

}
