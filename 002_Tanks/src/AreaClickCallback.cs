/*
 * Forwards an NGUI click on this object to a stored callback, passing the current touch's screen
 * position.
 */
using System;
using UnityEngine;

public class AreaClickCallback : MonoBehaviour {

    private Action<Vector2> onClick;

    public void SetData(Action<Vector2> onClick)
    {
        this.onClick = onClick;
    }

    private void OnClick()
    {
        if (onClick != null) onClick(UICamera.currentTouch.pos);
    }
}
