/*
 * Shows a crew member's details: a half-size portrait, a heal panel and one renderer per skill
 * slot, stacked in a table inside a scroll view. Awake builds every child once from prefabs.
 * SetData swaps the crew and moves the onChanged subscription to the new one, so any later change
 * to the crew redraws the panel through UpdateData. OnDestroy removes the subscription so the
 * destroyed panel is not called back.
 */
using UnityEngine;
using Tanks;

public class CrewInfo : MonoBehaviour
{
	public UIWidget hangarCrewContainer;
	public UITable skillsTable;
	public UIScrollView scrollView;
	public GameObject crewPrefab;
	public GameObject healPrefab;
	public GameObject passiveSkillPrefab;
	public GameObject activeSkillPrefab;
	
	private UserCrew crew;
	private HangarCrew crewRenderer;
	private OfficerSchoolActiveSkillRenderer activeSkillRenderer;
	private OfficerSchoolPassiveSkillRenderer eliteSkillRenderer;
	private OfficerSchoolPassiveSkillRenderer skill1Renderer;
	private OfficerSchoolPassiveSkillRenderer skill2Renderer;
	private OfficerSchoolPassiveSkillRenderer skill3Renderer;
	private OfficerSchoolActiveSkillRenderer skill4Renderer;
	private HealRenderer healRenderer;
	
	public void Awake()
	{
		// Each renderer is created only once here; UpdateData only refills them.
		var go = NGUITools.AddChild(hangarCrewContainer.gameObject, crewPrefab);
		crewRenderer = go.GetComponent<HangarCrew>();
		// The portrait is shown at half size, and its collider is turned off so it is display
		// only.
		crewRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		crewRenderer.GetComponent<BoxCollider>().enabled = false;
		NGUIToolsExt.BringForwardInParent(crewRenderer.gameObject, hangarCrewContainer.gameObject);

		go = NGUITools.AddChild( skillsTable.gameObject, healPrefab );
		healRenderer = go.GetComponent<HealRenderer>();
		
		go = NGUITools.AddChild(skillsTable.gameObject, activeSkillPrefab);
		activeSkillRenderer = go.GetComponent<OfficerSchoolActiveSkillRenderer>();

		go = NGUITools.AddChild(skillsTable.gameObject, passiveSkillPrefab);
		eliteSkillRenderer = go.GetComponent<OfficerSchoolPassiveSkillRenderer>();
		
		go = NGUITools.AddChild(skillsTable.gameObject, passiveSkillPrefab);
		skill1Renderer = go.GetComponent<OfficerSchoolPassiveSkillRenderer>();
		go = NGUITools.AddChild(skillsTable.gameObject, passiveSkillPrefab);
		skill2Renderer = go.GetComponent<OfficerSchoolPassiveSkillRenderer>();
		go = NGUITools.AddChild(skillsTable.gameObject, passiveSkillPrefab);
		skill3Renderer = go.GetComponent<OfficerSchoolPassiveSkillRenderer>();
		
		go = NGUITools.AddChild(skillsTable.gameObject, activeSkillPrefab);
		skill4Renderer = go.GetComponent<OfficerSchoolActiveSkillRenderer>();
	}
	
	/// <summary>
	/// Unsubscribes from the old crew before subscribing to the new one, so one panel is never
	/// redrawn by two crews; passing the same crew twice still leaves a single subscription.
	/// </summary>
	public void SetData(UserCrew crew)
	{
		if (this.crew != null)
		{
			this.crew.onChanged -= UpdateData;
		}
		this.crew = crew;
		if (this.crew != null)
		{
			this.crew.onChanged += UpdateData;
		}
		UpdateData();
	}

	/// <summary>
	/// Needs crew to be set, since crew.wounds is read without a null check. Slot indices are
	/// fixed: 2 and 5 go to the active-skill renderers, 1, 3 and 4 to the passive ones, and 6 to
	/// the elite skill.
	/// </summary>
	public void UpdateData()
	{
		var wound = crew.wounds.Count > 0 ? crew.wounds[0] : null;
		var crewTank = Query.instance.GetCrewTank(crew);

		crewRenderer.SetCrew( crew );

		healRenderer.SetData( crew, OnHeal );

		activeSkillRenderer.SetCurrentSkill( crew, 2, true );

		// The elite slot is filled and shown only when the crew has an elite skill id.
		if(crew.eliteSkillId > 0)
		{
			eliteSkillRenderer.SetData( crew, 6, true );
		}
		eliteSkillRenderer.gameObject.SetActive(crew.eliteSkillId > 0);

		skill1Renderer.SetData( crew, 1, true );
		skill2Renderer.SetData( crew, 3, true );
		skill3Renderer.SetData( crew, 4, true );
		
		skill4Renderer.SetCurrentSkill( crew, 5, true );

		// Lays the table out again after rows may have been hidden or shown, then resets the
		// scroll position.
		skillsTable.Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Heal success callback passed to HealRenderer; it only lays the table out again.
	/// </summary>
	void OnHeal()
	{
		skillsTable.Reposition();
	}
	
	public void OnDestroy()
	{
		if (crew != null)
		{
			crew.onChanged -= UpdateData;
		}
	}
}
