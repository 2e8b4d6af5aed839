/*
 * Shows an arena opponent's card. It extends the inherited log info menu with the opponent's name,
 * level, clan and total squad power. Show sets onClose before Init, and the Init delegate then
 * fills the card from the battle log entry. AfterCreate places the popup at a fixed offset above
 * centre.
 */
using System;
using Tanks;
using UnityEngine;

public class ArenaOpponentInfo : LogInfoMenu
{
	public UILabel placeLabel;

	public UILabel nameLabel;

	public UILabel clanLabel;

	public UILabel levelLabel;

	public UILabel totalPowerLabel;

	public UISprite placeIcon;

	public UISprite clanIcon;

	public static ArenaOpponentInfo Show(GameObject parent, UserBattleLog opponentUserBattle, Action onClose = null, float? seconds = null)
	{
		GameObject popupObject = Create<UIRoot, ArenaOpponentInfo>("GUI/popups/arena/ArenaOpponentInfo");
		ArenaOpponentInfo instance = popupObject.GetComponent<ArenaOpponentInfo>();
		instance.onClose = onClose;
		instance.Init(delegate
		{
			instance.SetData(opponentUserBattle, seconds);
		});
		return instance;
	}

	protected override void AfterCreate()
	{
		base.AfterCreate();
		base.transform.localPosition = new Vector3(0f, 180f, 0f);
	}

	private void SetData(UserBattleLog opponentUserBattle, float? seconds)
	{
		// The inherited overload fills the squad part first. The background is then made 116 units
		// taller to fit the opponent header. Because this is added on every call, calling SetData
		// twice grows it twice.
		SetData(opponentUserBattle.enemySquad, seconds);
		background.height += 116;
		nameLabel.text = opponentUserBattle.enemyName;
		levelLabel.text = opponentUserBattle.enemyLvl.ToString();
		clanLabel.text = opponentUserBattle.enemyClan;
		// With no clan the icon sprite is cleared. Otherwise it uses the clan's icon name.
		clanIcon.spriteName = ((opponentUserBattle.enemyClan != null) ? opponentUserBattle.enemyClanIcon : string.Empty);
		placeLabel.text = string.Empty;
		totalPowerLabel.text = opponentUserBattle.enemySquadPower.ToString();
	}
}
