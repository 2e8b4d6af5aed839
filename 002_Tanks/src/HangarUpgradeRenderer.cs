/*
 * Shows an upgrade's icon, using the enum name as the sprite, or an empty-slot placeholder for
 * UpgradeType.none.
 */
using UnityEngine;
using Tanks;

public class HangarUpgradeRenderer : MonoBehaviour {

	public UISprite icon;
	public UIWidget emptyContainer;

	public void SetData(UpgradeType type)
	{
		icon.gameObject.SetActive (type != UpgradeType.none);
		emptyContainer.gameObject.SetActive (type == UpgradeType.none);
		icon.spriteName = type.ToString ();
	}
}
