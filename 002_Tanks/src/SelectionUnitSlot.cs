/*
 * Pickable unit cell in the selection grid. It embeds a half-scale hangar renderer with its
 * collider off and shows the lineup position when the unit is chosen. For events it also shows an
 * HP bar and a wounded mark, taken from the first mission's squad data. UpdateTank recomputes
 * isActive, which becomes false for chosen units, units that cannot be selected and, in events,
 * units at zero HP.
 */
using Tanks;
using UnityEngine;
using System.Linq;

public class SelectionUnitSlot : MonoBehaviour
{
	[HideInInspector]
	public SelectionUnits su;
	public bool isActive = true;

	public HangarUnit tank;
	public GameObject hangarTankRendererContainer;
	public GameObject hangarTankPrefab;
	public UIWidget selectedForFightContainer;
	public UIWidget woundedContainer;
	public UIProgressBar hpBar;
	public UILabel slot;
	
	private HangarTankRenderer hangarTankRenderer;
	private bool isEvent;
	private int currentHP;
	private System.Action<HangarUnit> onClick;

	public void Awake()
	{
		this.GetComponent<LongTap>().enabled = false;

		GameObject hangarRendererObj = NGUITools.AddChild(hangarTankRendererContainer, hangarTankPrefab);
		hangarTankRenderer = hangarRendererObj.GetComponent<HangarTankRenderer>();
        hangarTankRenderer.GetComponent<BoxCollider>().enabled = false;

		NGUIToolsExt.BringForwardInParent(gameObject, hangarTankRenderer.gameObject);
		NGUIToolsExt.BringForwardInParent(gameObject, selectedForFightContainer.gameObject);
        NGUIToolsExt.BringForwardInParent(gameObject, woundedContainer.gameObject);
		NGUIToolsExt.BringForwardInParent(gameObject, hpBar.gameObject);
	}

	public void SetTank(HangarUnit tank, bool isEvent=false, System.Action<HangarUnit> onClick = null)
	{
		this.tank = tank;
		this.onClick = onClick;
		this.isEvent = isEvent;

		// An index of -1 means the unit is not in the lineup: the label reads 0 and the selected
		// overlay stays hidden.
		UpdateTank(-1);
	}

	public void OnClickTank()
	{
		if (this.onClick != null)
			this.onClick(tank);
	}
	
	public void UpdateTank(int slotIndex)
	{
		// The index is zero-based, so index 2 shows 3.
		slot.text = (slotIndex + 1).ToString();
        selectedForFightContainer.gameObject.SetActive(slotIndex > -1);
		
		hangarTankRenderer.SetTank(tank, null);
		hangarTankRenderer.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        currentHP = tank.GetBaseMaxHp();
		if (isEvent)
		{
			var mission = EventService.Instance.ListUserMissionEvents().FirstOrDefault().Value;
			// A mission without squad data, or a unit missing from it, counts as full HP.
			var unitState = mission.squadData == null ? null : mission.squadData.Find(unit => (tank.id == unit.unitId));
            currentHP = unitState == null ? tank.GetBaseMaxHp() : unitState.hp;

			// For example, 300 of 1200 HP fills the bar to 0.25.
			hpBar.value = (float)currentHP / (float)tank.GetBaseMaxHp();
			woundedContainer.gameObject.SetActive(currentHP <= 0);
		}
		else
		{
			woundedContainer.gameObject.SetActive(false);
		}
		
		hpBar.gameObject.SetActive(isEvent);
		
		if (slotIndex > -1 || !tank.AvailableForSelection || (isEvent && currentHP <= 0))
		{
			isActive = false;
		}
		else
		{
			isActive = true;
		}
	}

	public int GetId()
	{
		// Returns -1 when no unit is set.
		return tank!=null ? tank.id : -1;
	}

	public void OnLongTap()
	{
		if (tank.crew != null)
		{
			CrewInfoScreen.Show(tank.crew);
		}
	}
}
