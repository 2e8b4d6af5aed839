/*
 * Renders one event reward tier: its points threshold, an item renderer for each reward, and a
 * claimed marker.
 */
using Tanks;
using UnityEngine;

public class EventRewardRenderer : MonoBehaviour
{
	public UILabel    pointsLabel;
	public UIGrid     grid;

	public UIWidget   claimedContainer;

	public GameObject itemRenderer;

	public void SetData(EventReward data, bool isCollected)
	{
		pointsLabel.text = data.points.ToString();

		foreach (var item in data.rewards)
		{
			// Each reward item is drawn at double scale and gets a UIDragScrollView so it can drag
			// the enclosing scroll view.
			var listItem = NGUITools.AddChild(grid.gameObject, itemRenderer);
			var renderer = listItem.GetComponent<ItemRenderer>();
			renderer.SetData(item.type, item.item, item.num, null);
			listItem.transform.localScale = new Vector3(2,2,2);
			listItem.AddComponent<UIDragScrollView>();
			grid.gameObject.BringForwardInParent(listItem);
		}

		grid.Reposition();
		claimedContainer.gameObject.SetActive(isCollected);
		// Done after the item loop, so the claimed marker is brought forward after every item.
		grid.gameObject.BringForwardInParent(claimedContainer.gameObject);
	}
}
