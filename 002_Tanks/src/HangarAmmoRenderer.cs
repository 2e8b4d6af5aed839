/*
 * Fills one shell row in the hangar list with the shell's name, icon, count and stats, and reports
 * that shell back when the row's toggle becomes selected.
 */
using UnityEngine;
using Tanks;
using System;

public class HangarAmmoRenderer : MonoBehaviour
{
	public UILabel nameLabel;
	public UISprite icon;
	public UISprite selectedIcon;
	public UILabel damageValueLabel;
	public UILabel radiusValueLabel;
	public UILabel piercingValueLabel;
	public UILabel countLabel;
	private Action<ShellShop> callback;
	private ShellShop shell = null;

	public void SetAmmo(ShellShop shell, int count, bool isActive, bool isSelected, Action<ShellShop> callback)
	{
		// A null shell leaves the row as it was, including any earlier callback.
		if (shell == null)
		{
			return;
		}

		icon.spriteName = shell.icon;
		this.shell = shell;
		this.callback = callback;
		selectedIcon.gameObject.SetActive(isActive);
		nameLabel.text = Localization.Get(shell.name);
		countLabel.text = "" + count;
		damageValueLabel.text = "" + shell.mindamage + "-" + shell.maxdamage;
		radiusValueLabel.text = "" + shell.range * 30;
		piercingValueLabel.text = "" + shell.armor_piercing;

		var toggle = GetComponent<UIToggle>();
		if (toggle != null)
		{
			toggle.value = isSelected;
		}
	}

	public void AmmoSelected()
	{
		// UIToggle.current is the toggle raising this event; turning it off fires too, so only the
		// switch to on reports the shell.
		if( !UIToggle.current.value)
		{
			return;
		}
		if (callback != null)
		{
			callback (shell);
		}
	}
}
