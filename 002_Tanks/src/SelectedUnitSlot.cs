/*
 * Lineup slot that holds one selected hangar unit and shows it as full, empty, locked or buy. The
 * isLocked and isBuySlot flags record the latter two states. Deselecting empties the slot and then
 * tells the SelectionUnits owner which unit left.
 */
using UnityEngine;
using Tanks;

public class SelectedUnitSlot : MonoBehaviour
{
	public HangarUnit tank;
	public UITexture icon;
	public GameObject highlight;
	public UILabel tankPower;
	public GameObject fullSlot;
	public GameObject emptySlot;
	public GameObject lockedSlot;
	public GameObject buySlot;
	public SelectionUnits su;
	public bool isLocked;
	public bool isBuySlot;
	
	private void Awake()
	{
		// Starting empty puts the four state objects, icon and power text in a consistent state.
		UnsetTank();
	}
	
	public void DeselectTank()
	{
		if (tank != null)
		{			
			// The unit is kept in a local because UnsetTank nulls the field before su is told
			// which one left.
			HangarUnit deselected = tank;
			UnsetTank();
			su.DeselectTank(deselected);
		}
	}
	
	public void SetTank(HangarUnit tank)
	{
		this.tank = tank;
		icon.mainTexture = DLCManager.GetData<Texture>(tank.unit.GetIcon());

		// When DLCManager returns no texture, a bundled Resources texture under the same icon name
		// is used.
		if (icon.mainTexture == null)
		{
            icon.mainTexture = Resources.Load<Texture>("Textures/Tanks/" + tank.unit.GetIcon());
		}

		highlight.SetActive(false);
		tankPower.text = string.Format("{0}", tank.power);
		
		ShowFullSlot ();
	}
	
	public void UnsetTank()
	{
		icon.mainTexture = null;
		tankPower.text = string.Empty;
		highlight.SetActive(false);
		
		tank = null;
		
		ShowEmptySlot();
	}
	
	public void SetLocked()
	{
		ShowLockSlot();
		isLocked = true;
	}

	public void SetBuy()
	{
		ShowBuySlot();
		// A buy slot also counts as locked. ShowFullSlot and ShowEmptySlot clear isLocked but
		// leave isBuySlot as it is.
		isLocked = true;
		isBuySlot = true;
	}
	
	private void ShowFullSlot()
	{
		fullSlot.SetActive(true);
		emptySlot.SetActive(false);
		lockedSlot.SetActive(false);
		buySlot.SetActive(false);
		isLocked = false;
	}
	
	private void ShowEmptySlot()
	{
		fullSlot.SetActive(false);
		emptySlot.SetActive(true);
		lockedSlot.SetActive(false);
		buySlot.SetActive(false);
		isLocked = false;
	}
	private void ShowLockSlot()
	{
		fullSlot.SetActive(false);
		emptySlot.SetActive(false);
		lockedSlot.SetActive(true);
		buySlot.SetActive(false);
	}
	private void ShowBuySlot()
	{
		fullSlot.SetActive(false);
		emptySlot.SetActive(false);
		lockedSlot.SetActive(false);
		buySlot.SetActive(true);
	}
	
	public void OnLongTap()
	{
		if (tank != null && tank.crew != null)
		{
			CrewInfoScreen.Show(tank.crew);
		}
	}

	public void OnDestroy()
	{
		// Dropping the texture reference on destroy releases the slot's hold on it.
		this.icon.mainTexture = null;
	}
}
