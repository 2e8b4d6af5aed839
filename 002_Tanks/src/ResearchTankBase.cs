/*
 * Base for research tree tank cells. SetData stores the tank, the research and the click callback
 * for subclasses to read, and OnClick passes the stored research to that callback when one was
 * given.
 */
using System;
using UnityEngine;

public class ResearchTankBase : MonoBehaviour, IResearchElement
{

    private Action<UserResearch> onClick;

    //Implementation should use this fields
    protected UserResearch research;
    protected Tanks.DefaultUnit tank;

    #region IResearchElement implementation

    public virtual void SetData(Tanks.DefaultUnit tank, UserResearch research, Action<UserResearch> onClick = null)
    {
        this.tank = tank;
        this.research = research;
        this.onClick = onClick;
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
