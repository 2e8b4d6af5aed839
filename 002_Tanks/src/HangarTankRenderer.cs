/*
 * Renders one hangar tank tile. SetTank binds a HangarUnit, subscribes to its change event and
 * redraws the tile; when there is no tank or no unit, the tile shows a buy-slot placeholder
 * instead. Redrawing also binds the tank's crew, whose own change event refreshes the ammo, crew
 * and upgrade status icons. Selection is reported through the callback given to SetTank, and the
 * LockableElement overrides dim and disable the tile.
 */
using UnityEngine;
using System;
using Tanks;

public class HangarTankRenderer : LockableElement
{
	public UISprite bg;
	public UISprite frame;
	public UISprite line;
	public UILabel nameLabel;
	public UILabel typeLabel;
	public UILabel powerLabel;
	public UILabel tierLabel;
	public UISprite flagIcon;
	public UITexture icon;

	public UIWidget skillContainer;
	public UISprite skillIcon;

	public UIWidget skillWoundContainer;

	public UIWidget activeContainer;
	public UIWidget buySlotContainer;

	public UIWidget crewStatusContainer;
	public UIWidget tankStatusContainer;
	public UIWidget tankUpContainer;

	public UISprite tankStatusIcon;
	public UISprite crewStatusIcon;

	public UISprite shareContainer;

	public UIGrid statusGrid;
	
	[HideInInspector]
	public HangarUnit tank;
	
	private UserCrew crew;
	
	private Action<Tanks.HangarUnit> selectedCallback;

	void OnDestroy()
	{
		// Passing null unsubscribes from the tank and crew events, so a destroyed tile stops
		// receiving change notifications.
		SetTank (null, null);
	}

	public void SetTank(HangarUnit tank, Action<Tanks.HangarUnit> selectedCallback = null)
	{
		this.selectedCallback = selectedCallback;

		// Unsubscribing from the previous tank first means rebinding never leaves a tile listening
		// to two tanks.
		if (this.tank != null) {
			this.tank.onChanged -= TankChanged;
		}

		this.tank = tank;

		if (this.tank != null) {
			this.tank.onChanged += TankChanged;
		}

		TankChanged ();
	}

	private void TankChanged()
	{
		if (tank == null || tank.unit == null) {
			activeContainer.gameObject.SetActive(false);
			buySlotContainer.gameObject.SetActive(true);

			icon.mainTexture = null;
			
			SetCrew(null);
		} else {
			// Elite tanks get a gold background, divider, frame and name outline; all others get
			// green.
			bg.color = !tank.unit.IsElite() ? new Color32 (132, 136, 84, 255) : new Color32 (198, 155, 51, 255);
			line.spriteName = !tank.unit.IsElite() ? "divider_green_01" : "divider_gold_01";
			frame.spriteName = !tank.unit.IsElite() ? "frame_green" : "frame_yellow";

			SetCrew(tank.crew);
			
			activeContainer.gameObject.SetActive(true);
			buySlotContainer.gameObject.SetActive(false);
			
			nameLabel.text = tank.GetName(null);
			nameLabel.effectColor = !tank.unit.IsElite() ? new Color32(132, 136, 84, 255) : new Color32(198, 155, 51, 255);
			
			flagIcon.spriteName = UnitSideIcon.GetSideFlag(tank.unit.unit_side);
			// The icon is looked up through DLCManager first, falling back to Textures/Tanks/ in
			// Resources when that returns null.
			icon.mainTexture = DLCManager.GetData<Texture> (tank.unit.GetIcon ());
            if (icon.mainTexture == null)
            {
                icon.mainTexture = Resources.Load<Texture>("Textures/Tanks/" + tank.unit.GetIcon());
            }
			typeLabel.text = tank.unit.GetTankType();
			powerLabel.text = tank.power.ToString();
			// The tier indexes romanTierSymbols directly, so it must lie within that array's
			// range.
			tierLabel.text = Heap.romanTierSymbols[tank.unit.tier];
			
			shareContainer.gameObject.SetActive(tank.IsShared());
		}
	}

	private void SetCrew(UserCrew value)
	{
		if (crew != null) {
			crew.onChanged -= new Action (CrewChanged);
		}
		
		crew = value;
		
		if (crew != null) {
			crew.onChanged += new Action (CrewChanged);
		}

		skillContainer.gameObject.SetActive(crew != null);

		// Shows the crew's second skill, at level 1 when the stored level is zero or below.
		Skills skill = crew != null ? Query.instance.GetSkill(crew.skillId2, crew.skilllvl2 <= 0 ? 1 : crew.skilllvl2) : null;
		skillIcon.spriteName = skill == null ? string.Empty : skill.name;

		// The wound marker appears only when the crew's first wound is heavy.
		skillWoundContainer.gameObject.SetActive(crew != null && crew.wounds.Count > 0 && crew.wounds[0].type == WoundType.Heavy);

		ShowStatuses ();
	}

	private void CrewChanged()
	{
		ShowStatuses ();
		skillWoundContainer.gameObject.SetActive(crew != null && crew.wounds.Count > 0 && crew.wounds[0].type == WoundType.Heavy);
	}

	private void ShowStatuses()
	{
		// With no tank bound, the status icons are left as they are.
		if (tank == null) {
			return;
		}

		bool noAmmo = tank.unit != null && tank.IsNoAmmo();
		bool lowAmmo = tank.unit != null && tank.IsLowAmmo();

		// When wounds are present, the heal icon replaces the crew icon. A healthy crew keeps the
		// previous sprite, but its container is hidden below.
		if (crew == null) {
			crewStatusIcon.spriteName = "status_crew_01";
		} else if (crew.wounds.Count > 0) {
			crewStatusIcon.spriteName = "status_heal_01";
		}

        if (lowAmmo || noAmmo)
        {
            // No ammo takes precedence: the icon is red when ammo is empty and amber when it is
            // only low.
            tankStatusIcon.color = !noAmmo ?
                new Color32(229, 174, 43, 255) :
                new Color32(186, 33, 26, 255);
        }

		tankStatusContainer.gameObject.SetActive(noAmmo || lowAmmo);
		crewStatusContainer.gameObject.SetActive(crew == null || crew.wounds.Count > 0);
		// The upgrade marker shows once the set upgrades reach or exceed the available ones.
		tankUpContainer.gameObject.SetActive(tank.GetUpgradesSet () >= tank.GetUpgradesAvailable ());

		statusGrid.Reposition ();
	}

	public void TankSelected()
	{
		// UIToggle.current is the toggle raising this event. Turning it off is ignored, so the
		// callback fires only on selection.
		if (!UIToggle.current.value) {
			return;
		}

		if (selectedCallback != null) {
			selectedCallback(tank);
		}
	}

	public void SetSelected(bool value)
	{
		var toggle = this.gameObject.GetComponent<UIToggle>();
	
		if(toggle != null)
		{
			toggle.value = value;
		}
	}


	#region implemented abstract members of LockableElement

	public override void Lock ()
	{
		// A locked tile ignores clicks through its disabled collider and is drawn at 30% opacity.
		this.collider.enabled = false;

		this.GetComponent<UIWidget> ().alpha = 0.3f;
	}

	public override void Unlock ()
	{
		this.collider.enabled = true;

		this.GetComponent<UIWidget> ().alpha = 1.0f;
	}

	public override int GetId ()
	{
		// -1 marks a tile with no tank.
		return tank != null ? tank.id : -1;
	}

	#endregion
}
