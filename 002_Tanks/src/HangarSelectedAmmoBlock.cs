/*
 * Shows a shell slot's icon and its "current/max" count, such as "3/10". A null shell shows the
 * empty-ammo sprite with a blank count.
 */
using UnityEngine;

public class HangarSelectedAmmoBlock : MonoBehaviour
{
	public UILabel count;
	public UISprite icon;

	public void SetShell(Tanks.ShellShop shell_type, int current, int max, bool autoReload)
	{
		if (shell_type != null) {
			icon.spriteName = !string.IsNullOrEmpty (shell_type.icon) ? shell_type.icon : "empty_ammo";
			count.text = (current + "/" + max);
		}
		else 
		{
			icon.spriteName = "empty_ammo";
            count.text = string.Empty;
		}
	}
}
