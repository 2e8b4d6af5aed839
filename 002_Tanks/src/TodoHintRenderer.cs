/*
 * Builds one hint row: an icon and localized title keyed by the hint name, then one item renderer
 * per reward added to the grid, which is laid out once after all rows are in place.
 */
using Tanks;
using UnityEngine;

public class TodoHintRenderer : MonoBehaviour
{
	public GameObject itemPrefab;

	public UILabel titleLabel;

	public UISprite icon;

	public UIGrid grid;

	public void SetData(TodoRewardHint hint)
	{
		icon.spriteName = TodoPopup.GetHintIcon(hint.name);
		titleLabel.text = Localization.Get("todoPopup.hint_" + hint.name);
		GameObject gameObject;
		foreach (Bonus reward in hint.rewards)
		{
			gameObject = NGUITools.AddChild(grid.gameObject, itemPrefab);
			gameObject.GetComponent<TodoHintItemRenderer>().SetData(reward);
			NGUIToolsExt.BringForwardInParent(grid.gameObject, gameObject);
		}
		grid.Reposition();
	}
}
