/*
 * Base slot with an empty Refresh hook for offer slots.
 */
using UnityEngine;

public class OfferItem : MonoBehaviour
{
    public virtual void Refresh()
    {
        
    }
}
