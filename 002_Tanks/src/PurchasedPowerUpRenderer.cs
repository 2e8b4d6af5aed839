/*
 * Shows a power-up by setting the icon sprite to the given name and the amount text.
 */
using Tanks;
using UnityEngine;



public class PurchasedPowerUpRenderer : MonoBehaviour
{
    public UISprite icon;
    public UILabel amountLabel;

    public void SetData(string powerUp, int amount)
    {
        icon.spriteName = powerUp;
        amountLabel.text = amount.ToString();
    }
}
