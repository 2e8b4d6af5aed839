using UnityEngine;

public class BaseOfferRenderer : MonoBehaviour
{
    public virtual void SetData(UserAction action)
    {

    }

    public virtual void Refresh()
    {

    }
}
