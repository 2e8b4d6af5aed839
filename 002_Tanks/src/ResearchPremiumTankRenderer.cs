/*
 * Renders a premium tank cell in the research tree. The base class stores the data, then
 * UpdateData fills the icon, name, power and tier, and dims the cell and shows a lock when the
 * user's tier is below the tank's tier.
 */
using System;
using UnityEngine;

public class ResearchPremiumTankRenderer : ResearchTankBase
{

    public UIWidget normalContainer;
    public UISprite lockedIcon;

    public UILabel nameLabel;
    public UILabel powerLabel;
    public UILabel tierLabel;
    public UISprite powerIcon;

    public UITexture tankIcon;

    #region IResearchElement implementation
    public override void SetData(Tanks.DefaultUnit tank, UserResearch research, Action<UserResearch> onClick)
    {
        base.SetData(tank, research, onClick);
        UpdateData();
    }
    #endregion

    public void UpdateData()
    {
        if (tank == null)
        {
            return;
        }

        // For example, a tier 3 user with a tier 4 tank is unavailable, giving alpha 0.5 and the
        // lock shown; a user at tier 4 or higher sees full alpha.
        bool isAvailable = Query.instance.CurrentUser.Tier >= tank.tier;

        normalContainer.alpha = isAvailable ? 1.0f : 0.5f;
        tankIcon.mainTexture = DLCManager.GetData<Texture>(tank.GetIcon());
        tankIcon.alpha = isAvailable ? 1.0f : 0.5f;
        
        nameLabel.text = Localization.Get(tank.GetLocaleName());
        powerLabel.text = tank.power.ToString ();
        tierLabel.text = tank.tier.ToString ();

        lockedIcon.gameObject.SetActive(!isAvailable);
    }
}
