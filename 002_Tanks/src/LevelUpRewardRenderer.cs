/*
 * Writes one reward's amount and sprite name into its label and icon.
 */
using UnityEngine;
using Tanks;

public class LevelUpRewardRenderer : MonoBehaviour
{
    public UILabel labelAmount;
    public UISprite icon;
    public BonusType bonusType;
    
    public void SetData(int amount, string icon)
    {
        labelAmount.text = "" + amount;
        this.icon.spriteName = icon;
    }
}
