/*
 * Modal popup that confirms a tank hire. Show builds it from a prefab and stores the caller's
 * callback. The popup fills with the tank card, the battle count from settings and the money
 * price. The hire button then closes it and runs that callback.
 */
using UnityEngine;
using System;

public class HirePopup : UIMenu
{
	public UILabel battlesLabel;
	public UILabel costLabel;
	public UIWidget tankContainer;
	public GameObject tankPrefab;
	private SelectionHireTankRenderer tankRenderer;
	private Action onHireClick;

	public HirePopup()
	{
		
	}
	
	public void Awake()
	{
		// The card is created once here and reused by every SetData call, so SetData needs Awake
		// to have run first.
		GameObject tankObj = NGUITools.AddChild(tankContainer.gameObject, tankPrefab);
		tankRenderer = tankObj.GetComponent<SelectionHireTankRenderer>();
		
		NGUIToolsExt.BringForwardInParent(tankContainer.gameObject, tankObj);
	}
	
	public static HirePopup Show(Tanks.HangarUnit tank, Action onHireClick)
	{
		GameObject popup = UIMenu.Create<UIRoot, HirePopup>("GUI/popups/tankSelection/HireVehiclePopup", Vector4.zero, true);
		HirePopup instance = popup.GetComponent<HirePopup>();
		// SetData is handed to Init as a callback instead of being called directly here.
		instance.Init(() => instance.SetData(tank));
		instance.onHireClick = onHireClick;
		return instance;
	}
	
	public void SetData(Tanks.HangarUnit tank)
	{
		tankRenderer.SetData(tank, null, null);
		
		battlesLabel.text = string.Format(Localization.Get("hirePopup.battles"), (int)Settings.Get<JSONObject>(Def.UnitHireBattles).n);
		costLabel.text = Tanks.SharingService.GetHirePriceM(tank).ToString();
	}
	
	public void OnHireClick()
	{
		// The popup closes first. With a null callback, the click only closes it.
		Close();
		if (onHireClick != null)
		{
			onHireClick();
		}
	}
}
