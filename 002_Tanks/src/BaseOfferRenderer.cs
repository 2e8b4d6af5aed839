/*
 * Empty virtual hooks that offer renderers override to fill and redraw.
 */
using UnityEngine;

public class BaseOfferRenderer : MonoBehaviour
{
    public virtual void SetData(Tanks.UserAction action)
    {

    }

    public virtual void Refresh()
    {

    }
}
