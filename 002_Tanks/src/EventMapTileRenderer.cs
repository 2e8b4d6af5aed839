/*
 * Draws one event-map tile and changes its look as the tile's state changes. SetData stores the
 * index, cell settings and click callback, fills dev-only debug labels, picks the type icon, bonus
 * icon and fight tier, colors the background, then hides the content through ShowObject(false).
 * Later calls to ShowObject, ShowObjectByBonus, Highlight and Block reveal the content, mark the
 * tile as open or openable, and toggle a block overlay. ShowObject, ShowObjectByBonus and Block
 * use the cellSettings stored by SetData.
 */
using System;
using Tanks;
using UnityEngine;

public class EventMapTileRenderer : MonoBehaviour {
	public UILabel labelDebug1;
	public UILabel labelDebug2;
	public UILabel labelDebug3;
	public UISprite bg;
	public UISprite bgBlock;
	public UISprite iconType;
	public UISprite bonusContainer;
	public UISprite bonusIcon;
	public UILabel  fightTierLabel;

	public Color closedTileColor;
	public Color canBeOpenedTileColor;
	public Color hardTileColor;
	public Color fightBlockColor;
	public Color encounterBlockColor;

	public UIWidget animationContainer;

	/// <summary>
	/// Hidden in the inspector because SetData assigns it.
	/// </summary>
	[HideInInspector]
	public int index;

	private Cell   cellSettings;
	private Action<int> onClick;

	public void SetData(int x, int y, int index, int userTier, bool isDangerZone, UserEventMapState userEventMapState, Cell cellSettings, Action<int> onClick = null)
	{
		this.index = index;

		this.cellSettings = cellSettings;
		this.onClick = onClick;

		if (SC.IsDev)
		{
			labelDebug1.gameObject.SetActive(true);
			labelDebug1.text = string.Format("{0}|{1}-{2}", x, y, index);

			labelDebug2.gameObject.SetActive(true);
			// Shows the cell type only when settings exist and the type is not None. Concatenating
			// with the empty string turns the enum into its name.
			labelDebug2.text = string.Format("{0}", cellSettings != null && cellSettings.type != Cell.Type.None ? string.Empty + cellSettings.type : string.Empty);

			// Shown only when the user's state holds a bonus; its text is not set here.
			labelDebug3.gameObject.SetActive(userEventMapState.bonus > 0);
		}

		if (cellSettings != null)
		{
			iconType.spriteName = cellSettings.type.ToString();
			iconType.MakePixelPerfect();

			if (cellSettings.type == Cell.Type.Bonus)
			{
				bonusContainer.gameObject.SetActive(true);
				bonusIcon.spriteName = cellSettings.bonusType.ToString();
			}

			if (cellSettings.type == Cell.Type.Fight)
			{
				// The shown tier is the cell's tierRange plus the user's tier, clamped to 1..10
				// before it indexes the Roman numeral table. For example, tierRange 2 with user
				// tier 9 gives 11, which is clamped to 10.
				fightTierLabel.text = Heap.romanTierSymbols[Mathf.Clamp(cellSettings.tierRange + userTier,1,10)];
			}

			fightTierLabel.gameObject.SetActive(cellSettings.type == Cell.Type.Fight);
		}

		// Danger-zone tiles start in the hard color. Highlight with AvailableForOpen can later
		// replace it with the openable color.
		bg.color = isDangerZone ? hardTileColor : closedTileColor;

		// Content starts hidden until ShowObject or ShowObjectByBonus reveals it.
		ShowObject(false);
	}



	public void ShowObject(bool show = true)
	{
		// For a bonus cell only the bonus container follows show, and the type icon stays hidden.
		// Other cell types do the reverse. With no settings, both follow show together.
		if (cellSettings != null)
		{
			if (cellSettings.type == Cell.Type.Bonus)
			{
				bonusContainer.gameObject.SetActive(show);
				iconType.gameObject.SetActive(false);
			}
			else
			{
				bonusContainer.gameObject.SetActive(false);
				iconType.gameObject.SetActive(show);
			}
		}
		else
		{
			bonusContainer.gameObject.SetActive(show);
			iconType.gameObject.SetActive(show);
		}
	}

	public void ShowObjectByBonus(Cell.BonusType bonusType, bool show = true)
	{
		if (cellSettings == null) return;
		// Only the two scouting bonuses reveal or hide the content; the other listed types change
		// nothing here.
		switch (bonusType)
		{
			case Cell.BonusType.ScoutingBonus:
			case Cell.BonusType.ScoutingEnemy:
				ShowObject(show);
				break;
			case Cell.BonusType.AllyPower:
				break;
			case Cell.BonusType.Artillery:
				break;
			case Cell.BonusType.RepairAll:
				break;
			case Cell.BonusType.Restore:
				break;
		}
	}

	public void Highlight(Cell.StateType cellState)
	{
		// Open hides the background, the block overlay and all content. AvailableForOpen only
		// recolors the background. Any other state leaves the tile as it is.
		switch (cellState)
		{
			case Cell.StateType.Open:
				bgBlock.gameObject.SetActive(false);
				bg.gameObject.SetActive(false);
				iconType.gameObject.SetActive(false);
				bonusContainer.gameObject.SetActive(false);
				break;
			case Cell.StateType.AvailableForOpen:
				bg.color = canBeOpenedTileColor;
				break;
		}
	}

	public void Block(Cell.StateType cellState, bool isFight)
	{
		bgBlock.gameObject.SetActive(cellState == Cell.StateType.Blocked);
		// The color is assigned whether or not the overlay is shown, using separate colors for
		// fight and encounter blocks.
		bgBlock.color    = !isFight ? encounterBlockColor : fightBlockColor;
	}

	/// <summary>
	/// Passes the argument, not the stored index field, to the callback.
	/// </summary>
	public void OnClick(int index)
	{
		if (onClick != null) onClick(index);
	}
}
