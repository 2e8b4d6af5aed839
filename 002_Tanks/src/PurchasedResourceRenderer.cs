/*
 * Shows an amount with an icon chosen by resource type; only money, parts and gold have icons
 * here.
 */
using Tanks;
using UnityEngine;



public class PurchasedResourceRenderer : MonoBehaviour
{
	public UILabel amountLabel;
	public UISprite resourceIcon;

	public void SetData(int amount, ItemType resource)
	{
		this.amountLabel.text = amount.ToString();
		// Any other item type leaves the icon sprite as it was.
		switch (resource)
		{
			case ItemType.Money:
				resourceIcon.spriteName = "money";
				break;

			case ItemType.Parts:
				resourceIcon.spriteName = "production_01";
				break;

			case ItemType.Gold:
				resourceIcon.spriteName = "gold";
				break;
		}
	}
}
