/*
 * Shows a self-closing list of a milestone's bonuses: SetData sets the title, adds disabled item
 * cells, sizes the clip area and divider to the item count and starts a three-second close timer;
 * a tap closes it sooner.
 */
using System.Collections;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class TodoTooltip : UIMenu
{
	private static TodoTooltip instance;

	public UILabel titleLabel;

	public UISprite line;

	public UIGrid itemGrid;

	public GameObject itemPrefab;

	public static TodoTooltip Show()
	{
		instance = UIMenu.Create<UIRoot, TodoTooltip>("GUI/popups/todo/elements/TodoTooltip").GetComponent<TodoTooltip>();
		instance.Init();
		return instance;
	}

	public void SetData(bool isTaken, List<Bonus> bonuses)
	{
		titleLabel.text = Localization.Get((!isTaken) ? "todoPopup.takeReward" : "todoPopup.rewardTaken");
		GameObject itemObject = null;
		foreach (Bonus bonus in bonuses)
		{
			itemObject = NGUITools.AddChild(itemGrid.gameObject, itemPrefab.gameObject);
			itemObject.GetComponent<ItemRenderer>().SetData(bonus.type, bonus.item, bonus.num);
			itemObject.GetComponent<ItemRenderer>().SetEnabled(false);
			NGUIToolsExt.BringForwardInParent(itemGrid.transform.parent.gameObject, itemObject);
		}
		if (itemObject != null)
		{
			// Sizes scale with the item count plus padding; for example, 3 items 100 wide give a
			// clip width of 332 and a line height of 326. This step is skipped when the list is
			// empty.
			Vector4 clipRange = GetComponent<UIPanel>().clipRange;
			clipRange.z = (float)bonuses.Count * itemObject.GetComponent<UIWidget>().width + 32f;
			GetComponent<UIPanel>().clipRange = clipRange;
			line.height = bonuses.Count * itemObject.GetComponent<UIWidget>().width + 26;
		}
		StartCoroutine(Process(3f));
	}

	private IEnumerator Process(float? seconds)
	{
		yield return new WaitForSeconds(seconds.GetValueOrDefault());
		// If the tooltip was destroyed before the timer ends, Unity's overloaded comparison treats
		// it as null and Close is skipped.
		if (this != null)
		{
			Close();
		}
	}

	public void OnClick()
	{
		Close();
	}
}
