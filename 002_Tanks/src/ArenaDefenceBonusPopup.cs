/*
 * Shows a purchase popup for one arena battle bonus and sends the buy request. Show builds the
 * popup from its prefab and stores the bonus, battle data and callback inside the Init delegate,
 * which then calls SetData. The bonus value picks the localization keys, the icon and which price
 * button is visible. OnBuyClick shows a wait screen, starts the purchase and closes the popup
 * right away. OnSuccess or OnError later hides the wait screen; only success passes the stored
 * callback on to ProcessAction.
 */
using System;
using Tanks;
using UnityEngine;

public class ArenaDefenceBonusPopup : UIMenu
{
	public UILabel titleLabel;

	public UILabel subTitleLabel;

	public UILabel descLabel;

	public UISprite bonusIcon;

	public UILabel durationLabel;

	public UIButton moneyButton;

	public UILabel priceMoneyLabel;

	public UIButton goldButton;

	public UILabel priceGoldLabel;

	private BattleRequestResult battleData;

	private Action callback;

	private ArenaService.DefenceBonus bonus;

	public static ArenaDefenceBonusPopup Show(ArenaService.DefenceBonus bonus, BattleRequestResult battleData, Action callback)
	{
		GameObject popupObject = Create<UIRoot, ArenaDefenceBonusPopup>("GUI/popups/arena/ArenaDefenceBonusPopup", Vector4.zero, false);
		ArenaDefenceBonusPopup instance = popupObject.GetComponent<ArenaDefenceBonusPopup>();
		instance.Init(delegate
		{
			instance.bonus = bonus;
			instance.battleData = battleData;
			instance.callback = callback;
			instance.SetData();
		});
		return instance;
	}

	private void SetData()
	{
		// Each key ends with the bonus enum's name, so every bonus kind needs its own title,
		// subtitle and description entries in the localization table.
		titleLabel.text = string.Format(Localization.Get("arenaDefenceBonus.title" + bonus));
		// Only the enum value 0 gets the defence icon; every other value gets the assault icon.
		bonusIcon.spriteName = ((bonus != 0) ? "assault_bonus_01" : "defence_bonus_01");
		subTitleLabel.text = Localization.Get("arenaDefenceBonus.subtitle" + bonus);
		descLabel.text = Localization.Get("arenaDefenceBonus.desc" + bonus);
		durationLabel.text = string.Format(Localization.Get("arenaBonusPopup.duration"), (int)Settings.Get<JSONObject>(Def.ArenaBonusDuration).n);
		// At most one price button is visible: the money button for ARMOR and the gold button for
		// DAMAGE. Both price labels are filled either way.
		moneyButton.gameObject.SetActive(bonus == ArenaService.DefenceBonus.ARMOR);
		goldButton.gameObject.SetActive(bonus == ArenaService.DefenceBonus.DAMAGE);
		priceMoneyLabel.text = Settings.Get<JSONObject>(Def.ArenaDefenceBonusPrice).n.ToString();
		priceGoldLabel.text = Settings.Get<JSONObject>(Def.ArenaAttackBonusPrice).n.ToString();
	}

	public void OnBuyClick()
	{
		ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
		// The popup is closed right after the request starts, so OnSuccess and OnError run on an
		// instance that has already been closed.
		ArenaService.Instance.BuyBonus(bonus, battleData, null, OnSuccess, OnError);
		Close();
	}

	private void OnSuccess()
	{
		ActionScreen.Hide();
		ProcessAction(callback);
	}

	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
	}
}
