/*
 * Shows a skill card tooltip next to a tapped object, kept inside the screen, and closes it after
 * three seconds or on click. A static field holds the one open tooltip, and Show closes the
 * previous one before creating a new one. SetData picks the active or passive renderer, starts the
 * auto-close timer and then runs Layout.
 */
using System.Collections;
using Tanks;
using UnityEngine;

public class SkillTooltip : UIMenu
{
	public UIWidget rendererContainer;

	public GameObject activeSkillPrefab;

	public GameObject passiveSkillPrefab;

	/// <summary>
	/// The tooltip currently open. Show replaces it, and the timer closes whatever it holds when
	/// the timer fires.
	/// </summary>
	private static SkillTooltip instance;

	public static void Show(int skillId, int level, GameObject go)
	{
		if (instance != null)
		{
			instance.Close();
		}
		GameObject gameObject = Create<UIRoot, SkillTooltip>("GUI/popups/crewInfoScreen/SkillTooltip", Vector4.zero, false);
		instance = gameObject.GetComponent<SkillTooltip>();
		// The container starts at the world position of the tapped object. Layout later moves it
		// inward if it would go off screen.
		instance.rendererContainer.transform.position = go.transform.position;
		instance.Init(delegate
		{
			instance.SetData(skillId, level);
		});
	}

	private void SetData(int skillId, int level)
	{
		// A level of 0 or less is looked up as level 1, so a locked skill shows its first-level
		// stats.
		Skills skill = Query.instance.GetSkill(skillId, (level <= 0) ? 1 : level);
		// If no skill data exists for the id, the tooltip closes without showing anything.
		if (skill == null)
		{
			Close();
			return;
		}
		GameObject rendererGo;
		if (skill.type == Skills.SkillType.Active || skill.type == Skills.SkillType.Auto)
		{
			rendererGo = NGUITools.AddChild(rendererContainer.gameObject, activeSkillPrefab);
			rendererGo.GetComponent<OfficerSchoolActiveSkillRenderer>().SetSkill(skill);
		}
		else
		{
			rendererGo = NGUITools.AddChild(rendererContainer.gameObject, passiveSkillPrefab);
			rendererGo.GetComponent<OfficerSchoolPassiveSkillRenderer>().SetSkill(skill);
		}
		StartCoroutine(Process());
		Layout();
	}

	private void Layout()
	{
		// Uses the camera under the first UIRoot found in the scene to convert between world and
		// screen points.
		Camera uiCamera = ((UIRoot)Object.FindObjectOfType(typeof(UIRoot))).GetComponentInChildren<Camera>();
		Vector3 screenPoint = uiCamera.WorldToScreenPoint(rendererContainer.transform.position);
		Vector3 clampedPoint = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
		UIWidget widget = rendererContainer.GetComponent<UIWidget>();
		// Each edge is clamped so the widget's centre stays at least half its size from the screen
		// edge. Example: width 300 at screen x 100 gives 100 - 150 < 0, so x becomes 150. Half
		// sizes use integer division, so a width of 301 counts as 150. If the widget is wider than
		// the screen, the right-edge check runs second and wins.
		if (screenPoint.x - (float)(widget.width / 2) < 0f)
		{
			clampedPoint.x = widget.width / 2;
		}
		if (screenPoint.x + (float)(widget.width / 2) > NGUITools.screenSize.x)
		{
			clampedPoint.x = NGUITools.screenSize.x - (float)(widget.width / 2);
		}
		if (screenPoint.y - (float)(widget.height / 2) < 0f)
		{
			clampedPoint.y = widget.height / 2;
		}
		if (screenPoint.y + (float)(widget.height / 2) > NGUITools.screenSize.y)
		{
			clampedPoint.y = NGUITools.screenSize.y - (float)(widget.height / 2);
		}
		rendererContainer.transform.position = uiCamera.ScreenToWorldPoint(clampedPoint);
		rendererContainer.gameObject.BringForwardInParent();
	}

	private IEnumerator Process(float? seconds = 3f)
	{
		// A null duration gives a zero wait. The default is 3 seconds.
		yield return new WaitForSeconds(seconds.GetValueOrDefault());
		// Closes the tooltip held in the static field at that moment, which may be a newer one
		// than the tooltip that started this timer.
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
