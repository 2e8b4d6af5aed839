/*
 * Fills one battle log row with the enemy's name, level, clan, power, time since the battle and
 * rating change. It forwards its info button to the callback it was given.
 */
using System;
using Utility;
using UnityEngine;

public class LogMenuStateRenderer : MonoBehaviour
{
    public UILabel labelEnemyName;
    public UILabel labelEnemyLevel;
    public UILabel labelClanName;
    public UILabel labelEnemyPower;
    public UILabel labelActivityTime;
    public UILabel labelWinStatus;
    public UILabel labelDeltaPlaces;
    public UISprite deltaArrow;
    public UISprite clanIcon;

    public GameObject infoSpawnPoint;

    private Action onBtnClickInfo;


    public void SetData(UserBattleLog userBattleLog, Action onBtnClickInfo = null)
    {
        this.onBtnClickInfo = onBtnClickInfo;

        labelEnemyName.text = userBattleLog.enemyName;
        labelEnemyLevel.text = "" + userBattleLog.enemyLvl;
        labelClanName.text = userBattleLog.enemyClan;
        clanIcon.spriteName = Clan.GetClanIconByLogoKey(userBattleLog.enemyClanIcon);
        labelEnemyPower.text = "" + userBattleLog.enemySquadPower;
        labelActivityTime.text = TimeUtility.TimeAgo(userBattleLog.timestamp);
        // The rating delta is shown as given, without an added sign.
        labelDeltaPlaces.text = userBattleLog.ratingDelta.ToString();

        // A win tints the delta and arrow with one color and leaves the arrow upright. A loss uses
        // the other color and flips the arrow vertically.
        Color color = userBattleLog.win ? new Color32(177, 210, 68, 255) : new Color32(29, 30, 24, 255);
        labelDeltaPlaces.color = color;
        deltaArrow.color = color;
        deltaArrow.flip = userBattleLog.win ? UIBasicSprite.Flip.Nothing : UIBasicSprite.Flip.Vertically;
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnBtnClickShowInfo()
    {
        // Without a callback, the button does nothing.
        if (onBtnClickInfo != null)
        {
            onBtnClickInfo();
        }
    }
}
