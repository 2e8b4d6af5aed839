using System.Collections;
using Tanks;
using UnityEngine;

public class SkillTooltip : UIMenu
{
	public UIWidget rendererContainer;

	public GameObject activeSkillPrefab;

	public GameObject passiveSkillPrefab;

	private static SkillTooltip instance;

	public static void Show(int skillId, int level, GameObject go)
	{
		if (instance != null)
		{
			instance.Close();
		}
		GameObject gameObject = Create<UIRoot, SkillTooltip>("GUI/popups/crewInfoScreen/SkillTooltip", Vector4.zero, false);
		instance = gameObject.GetComponent<SkillTooltip>();
		instance.rendererContainer.transform.position = go.transform.position;
		instance.Init(delegate
		{
			instance.SetData(skillId, level);
		});
	}

	private void SetData(int skillId, int level)
	{
		Skills skill = Query.instance.GetSkill(skillId, (level <= 0) ? 1 : level);
		if (skill == null)
		{
			Close();
			return;
		}
		GameObject gameObject;
		if (skill.type == Skills.SkillType.Active || skill.type == Skills.SkillType.Auto)
		{
			gameObject = NGUITools.AddChild(rendererContainer.gameObject, activeSkillPrefab);
			gameObject.GetComponent<OfficerSchoolActiveSkillRenderer>().SetSkill(skill);
		}
		else
		{
			gameObject = NGUITools.AddChild(rendererContainer.gameObject, passiveSkillPrefab);
			gameObject.GetComponent<OfficerSchoolPassiveSkillRenderer>().SetSkill(skill);
		}
		StartCoroutine(Process());
		Layout();
	}

	private void Layout()
	{
		Camera componentInChildren = ((UIRoot)Object.FindObjectOfType(typeof(UIRoot))).GetComponentInChildren<Camera>();
		Vector3 vector = componentInChildren.WorldToScreenPoint(rendererContainer.transform.position);
		Vector3 v = new Vector3(vector.x, vector.y, vector.z);
		UIWidget component = rendererContainer.GetComponent<UIWidget>();
		if (vector.x - (float)(component.width / 2) < 0f)
		{
			v.x = component.width / 2;
		}
		if (vector.x + (float)(component.width / 2) > NGUITools.screenSize.x)
		{
			v.x = NGUITools.screenSize.x - (float)(component.width / 2);
		}
		if (vector.y - (float)(component.height / 2) < 0f)
		{
			v.y = component.height / 2;
		}
		if (vector.y + (float)(component.height / 2) > NGUITools.screenSize.y)
		{
			v.y = NGUITools.screenSize.y - (float)(component.height / 2);
		}
		rendererContainer.transform.position = componentInChildren.ScreenToWorldPoint(v);
		rendererContainer.gameObject.BringForwardInParent();
	}

	private IEnumerator Process(float? seconds = 3f)
	{
		yield return new WaitForSeconds(seconds.GetValueOrDefault());
		if (instance != null)
		{
			instance.Close();
		}
	}

	public void OnClick()
	{
		Close();
	}
}
