/*
 * UI slot for a chosen power-up with full, empty and locked states. Each state method toggles the
 * three state objects and clears the selection highlight. The empty and locked states reset the
 * tier colour to tier 1.
 */
using UnityEngine;
using Tanks;

public class SelectedPowerUpSlot : MonoBehaviour 
{	
	public PowerUp powerUp;
	public UISprite	icon;
	public GameObject fullSlot;
	public GameObject emptySlot;
	public GameObject lockedSlot;
	public UILabel labelCount;
	public UISprite tierBg;
	public UIWidget selectedSprite;
	public UILabel tier;

	public void SetData(UserItem userPowerUp)
	{
		SetSelected (false);

		// The icon, tier and level come from the Query power-up found by the item service's custom
		// id, not from the user item.
		int id = ItemService.Instance.GetItemCustomIdByUserItem (userPowerUp);
		powerUp = Query.instance.GetPowerUp (id);
		icon.spriteName = powerUp.GetIcon();
		// The shown count is capped at 4, so owning 7 shows 4 and owning 2 shows 2.
		labelCount.text = Mathf.Min(userPowerUp.amount, 4).ToString();
		tierBg.color = PowerUpClass.GetTierColor (powerUp.tier);
		tier.text = PowerUpClass.GetLevelName (powerUp.level);
		ShowFullSlot ();
	}
	
	public void ShowFullSlot()
	{
		SetSelected (false);
		fullSlot.SetActive(true);
		emptySlot.SetActive(false);
		lockedSlot.SetActive(false);
		labelCount.gameObject.SetActive (true);
	}
	
	public void ShowEmptySlot()
	{
		SetSelected (false);
		fullSlot.SetActive(false);
		emptySlot.SetActive(true);
		lockedSlot.SetActive(false);
		// With no item shown, the background falls back to the tier 1 colour.
		tierBg.color = PowerUpClass.GetTierColor (1);
	}
	
	public void ShowLockedSlot()
	{
		SetSelected (false);
		fullSlot.SetActive(false);
		emptySlot.SetActive(false);
		lockedSlot.SetActive(true);
		tierBg.color =PowerUpClass.GetTierColor(1);
	}

	public void SetSelected(bool value)
	{
		selectedSprite.gameObject.SetActive (value);
	}
}
