/*
 * Opens the unshare-vehicle popup, which shows the tank's sharing data in an item renderer.
 * Pressing unshare closes the popup and then runs the supplied callback, if there is one.
 */
using UnityEngine;
using System;
using Tanks;

public class UnsharePopup : UIMenu {

	public UIWidget itemContainer;
	public GameObject itemPrefab;

	private ItemRenderer itemRenderer;
	private Action onUnshareClick;

	public void Awake()
	{
		// Creates the item renderer once per popup and brings it forward within its container.
		GameObject itemObject = NGUITools.AddChild(itemContainer.gameObject, itemPrefab);
		itemRenderer = itemObject.GetComponent<ItemRenderer>();
		
		NGUIToolsExt.BringForwardInParent(itemContainer.gameObject, itemObject);
	}

	public static UnsharePopup Show(HangarUnit tank, Action onUnshareClick)
	{
		GameObject menuObject = UIMenu.Create<UIRoot, UnsharePopup>("GUI/popups/hangar/UnshareVehiclePopup", Vector4.zero);
		UnsharePopup instance = menuObject.GetComponent<UnsharePopup>();
		// SetData is handed to Init as its callback rather than being called here directly.
		instance.Init(() => { instance.SetData(tank); } );
		instance.onUnshareClick = onUnshareClick;

		return instance;
	}

	private void SetData(Tanks.HangarUnit tank)
	{
		// Shows the tank's sharing data under the Money bonus type with an amount of 0.
		itemRenderer.SetData(BonusType.Money, 0, tank.sharingData);
	}

	public void OnUnshareClick()
	{
		Close();

		if (onUnshareClick != null) {
			onUnshareClick();
		}
	}

}
