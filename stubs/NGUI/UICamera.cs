// Stand-in for NGUI's UICamera: the state of the current touch or mouse that the game reads (which object is
// under it, where it is, the camera that sees the menus). Whatever drives the input sets these fields before
// it sends the messages ("OnPress", "OnClick", "OnDrag"...) to the object.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>
    /// One touch (or the mouse): where it is and how far it moved since the last event.
    /// </summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
    }

    public static Camera currentCamera;
    public static GameObject hoveredObject;
    public static Vector2 lastTouchPosition = Vector2.zero;

    /// <summary>
    /// Id of the current touch; -1 is the left mouse button.
    /// </summary>
    public static int currentTouchID = -1;

    public static MouseOrTouch currentTouch;

    /// <summary>
    /// Whether the touch or mouse is over a menu object.
    /// </summary>
    public static bool isOverUI
    {
        get { return hoveredObject != null; }
    }
}
