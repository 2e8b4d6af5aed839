/*
 * Shows a base amount and a bonus amount of one resource side by side, through two resource
 * renderers.
 */
using Tanks;
using UnityEngine;



public class PurchasedBonusResourceRenderer : MonoBehaviour
{
    public PurchasedResourceRenderer item1;
    public PurchasedResourceRenderer item2;

    public void SetData(int amount, int bonusAmount, ItemType itemType)
    {
        this.item1.SetData(amount, itemType);
        this.item2.SetData(bonusAmount, itemType);
    }
}
