/*
 * Shows one crew member as a selectable list row. SetData stores the crew and click handler,
 * subscribes UpdateData to the crew's onChanged event and fills the name, icon, level, progress,
 * upgrade marker and tank name. Lock and Unlock switch input and dimming, and OnDestroy drops the
 * subscription. Awake caches the toggle, so EnableToggle and SetSelected depend on it having run.
 */
using UnityEngine;
using System;
using Tanks;

public class AcademyCrew : LockableElement
{
	public UILabel crewNameLabel;
	public UILabel tankLabel;
	public UISprite upgradeIcon;
    public UITexture crewIcon;
    public UILabel crewLevelLabel;
    public UISprite levelContainer;
    public ProgressBar crewExpProgress;
    [HideInInspector]
    public HangarCrew hangarCrew;

    private Action<Tanks.UserCrew> onClick;
    private Tanks.UserCrew crew;
    private UIToggle toggle;

	public void Awake()
	{
		toggle = GetComponent<UIToggle>();
	}

	public void SetData(Tanks.UserCrew crew, Action<Tanks.UserCrew> onClick)
	{
		this.crew = crew;
		this.onClick = onClick;
		// From here on, each change to the crew refreshes this row without another SetData call.
		crew.onChanged += UpdateData;
		UpdateData();
	}

    public void UpdateData()
    {
        crewNameLabel.text = crew.GetName();
        // The icon is only replaced when the lookup returns a texture; otherwise the previous
        // texture stays.
        Texture icon = DLCManager.GetData<Texture>(crew.GetIcon());
        if (icon != null)
        {
            crewIcon.mainTexture = icon;
        }
        crewLevelLabel.text = crew.level.ToString();
        crewExpProgress.UpdateProgress(crew.levelProgress);
	    upgradeIcon.gameObject.SetActive(CrewService.Instance.CanUpgradeAnySkill(crew));
		var crewTank = Query.instance.GetCrewTank(crew);
	    // A crew with no tank gets an empty label.
	    tankLabel.text = crewTank == null ? string.Empty : crewTank.GetName();
    }

    public override int GetId()
    {
        // Returns -1 before SetData has stored a crew.
        return crew == null ? -1 : crew.id;
    }

    public int GetLevel()
    {
        return crew == null ? -1 : crew.level;
    }

    public Tanks.UserCrew GetCrew()
    {
        return crew;
    }

    public override void Lock()
    {
        collider.enabled = false;
        // Half alpha is the visual sign of the locked state, alongside the disabled collider.
        GetComponent<UIWidget>().alpha = 0.5f;
    }

    public override void Unlock()
    {
        collider.enabled = true;
        GetComponent<UIWidget>().alpha = 1f;
    }

	public void EnableToggle(bool value)
	{
		// Hides the active sprite as well as disabling the toggle.
		toggle.activeSprite.gameObject.SetActive(value);
		toggle.enabled = value;
    }

    public void SetSelected(bool value)
    {
        toggle.Set(value);
    }

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(crew);
        }
    }

    public void OnDestroy()
	{
		if (crew != null)
		{
			crew.onChanged -= UpdateData;
		}
	}
}
