/*
 * Shows a tank's auto-reload state as a tinted ON/OFF label and icon, treating a null tank as off,
 * and shows the warning when ammo is low or empty.
 */
using Tanks;
using UnityEngine;

public class HangarAutoReloadBlock : MonoBehaviour
{
	public UISprite icon;

	public UILabel autoReloadLabel;

	public UIWidget lowAmmoContainer;

	public void SetData(HangarUnit tank)
	{
		lowAmmoContainer.gameObject.SetActive(tank != null && (tank.IsLowAmmo() || tank.IsNoAmmo()));
		Color stateColor = ((tank == null || !tank.autoReload) ? new Color32(145, 152, 118, byte.MaxValue) : new Color32(136, 162, 55, byte.MaxValue));
		Color color = (autoReloadLabel.color = stateColor);
		icon.color = color;
		autoReloadLabel.text = Localization.Get((tank == null || !tank.autoReload) ? "OFF" : "ON");
	}
}
