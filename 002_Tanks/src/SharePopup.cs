/*
 * Opens the share-vehicle popup with its scroll view reset and returns it to the caller. Pressing
 * share closes the popup and then runs the supplied callback, if there is one.
 */
using UnityEngine;
using System;
using Tanks;

public class SharePopup : UIMenu {
    public UIScrollView scrollView;
	private Action onShareClick;

	public static SharePopup Show(Action onShareClick)
	{
		GameObject menuObject = UIMenu.Create<UIRoot, SharePopup>("GUI/popups/hangar/ShareVehiclePopup", Vector4.zero);
		SharePopup instance = menuObject.GetComponent<SharePopup>();
		instance.Init(null);
		instance.onShareClick = onShareClick;
		instance.scrollView.ResetPosition();
		
		return instance;
	}
	
	public void OnShareClick()
	{
		Close();
		
		if (onShareClick != null) {
			onShareClick();
		}
	}
}
