/*
 * Renders an upgrade node in the research tree. Frame alpha and a state icon show its research
 * state, and a sprite named after the upgrade type shows the upgrade. OnClick passes the stored
 * research to the callback.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ResearchUpgradeRenderer : MonoBehaviour, IResearchElement
{
    public UISprite stateIcon;
    public UISprite frame;
    public UISprite upgradeIcon;

    private UserResearch research;
    private Action<UserResearch> onClick;

    /// <summary>
    /// State-to-sprite map used by both SetData overloads; Available and Researching share a
    /// sprite. Looking up a state that is not in the map throws.
    /// </summary>
    private static readonly Dictionary<ResearchState, string> researchIcons = new Dictionary<ResearchState, string>() 
    {
        {ResearchState.None, "research_locked_01"},
        {ResearchState.Available, "research_opened_01"},
        {ResearchState.Researching, "research_opened_01"},
        {ResearchState.Researched, "components_ok_01"}
    };

    #region IResearchElement implementation

    public void SetData(UserResearch research, DataHolder<Tanks.UpgradeType, float> upgrade, Action<UserResearch> onClick)
    {
        this.research = research;
        this.onClick = onClick;
        ResearchState state = ResearchService.Instance.GetState(research);
        // Only the None state dims the frame.
        frame.alpha = state != ResearchState.None ? 1f : 0.5f;
        stateIcon.spriteName = researchIcons[state];
        // The sprite name is the upgrade type's enum name.
        upgradeIcon.spriteName = upgrade.Value1.ToString();
    }

    /// <summary>
    /// Equipped-aware variant. The frame is full only once researched. The icon is the Researched
    /// sprite when isSet, the base upgrade icon when researched but not set, and the locked sprite
    /// otherwise.
    /// </summary>
    public void SetData(UserResearch research, DataHolder<Tanks.UpgradeType, float> upgrade, bool isSet, Action<UserResearch> onClick)
    {
        this.research = research;
        this.onClick = onClick;
        ResearchState state = ResearchService.Instance.GetState(research);
        frame.alpha = state == ResearchState.Researched ? 1f : 0.5f;
        stateIcon.spriteName = isSet ? researchIcons[ResearchState.Researched] : (state == ResearchState.Researched ? "base_upgrade_icon_01" : "research_locked_01");
        upgradeIcon.spriteName = upgrade.Value1.ToString();
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(research);
        }
    }

    public UserResearch GetData() 
    {
        return research;
    }
    #endregion
}
