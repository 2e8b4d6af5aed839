/*
 * Displays one event-map bonus slot. SetData stores the bonus type and three optional callbacks,
 * sets both icons from the type, and hands the count to UpdateData, which picks the normal view or
 * the buy view. Use, buy and long-tap input go to the stored callbacks, and a null callback is
 * skipped.
 */
using System;
using UnityEngine;

public class EventMapBonusRenderer : MonoBehaviour
{
	public UILabel    labelAmount;

	public UIWidget   normalContainer;
	public UIWidget   buyContainer;

	public UISprite   normalIcon;
	public UISprite   buyIcon;
	public UIToggle   selectionToggle;
	public TweenPosition tween;

	Cell.BonusType              type;
	private Action              onSelect;
	private Action              onBuy;
	private Action<Cell.BonusType>    onLongTap;


	public void SetData(Cell.BonusType type, int amount, Action onSelect = null, Action onBuy = null, Action<Cell.BonusType> onLongTap = null)
	{
		this.type = type;
		this.onSelect = onSelect;
		this.onBuy = onBuy;
		this.onLongTap = onLongTap;

		// Both icons use the sprite whose name is the enum value's name.
		normalIcon.spriteName =
		buyIcon.spriteName    = type.ToString();

		UpdateData(amount);
	}

	public void UpdateData(int amount)
	{
		// A count of zero or less shows the buy view. For example, amount 0 with a limit n of 3
		// shows "0/3" over the buy button.
		normalContainer.gameObject.SetActive(amount > 0);
		buyContainer.gameObject.SetActive(amount <= 0);
		labelAmount.text = amount + "/" + Settings.Get<JSONObject>(Def.EventMapBonusMaxLimit).n;
	}

	public void OnUseClick()
	{
		// The tween object is turned on and rewound on each use, so repeated clicks replay it.
		// OnTweenCompleted turns it off again.
		tween.gameObject.SetActive(true);
		tween.ResetToBeginning();
		tween.PlayForward();
		if (onSelect != null) onSelect();
	}

	public void OnTweenCompleted()
	{
		tween.gameObject.SetActive(false);
	}

	public void OnBtnClickBuy()
	{
		if (onBuy != null) onBuy();
	}

	public void OnLongTap()
	{
		if (onLongTap != null) onLongTap(type);
	}

	public void SetSelected(bool value)
	{
		// The toggle is assigned only when the value differs, so an equal value leaves it
		// untouched.
		if (selectionToggle.value != value)
		{
			selectionToggle.value = value;
		}
	}
}
