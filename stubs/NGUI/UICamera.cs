// Stand-in for NGUI's UICamera: the state of the current touch or mouse that the game reads (which object is
// under it, where it is, the camera that sees the menus). Whatever drives the input sets these fields before
// it sends the messages ("OnPress", "OnClick", "OnDrag"...) to the object. The device's touch (Input's first)
// is handled as NGUI's camera handles it: the object under its point (the nearest collider on the ray from the
// menus' camera, the camera under this object) gets "OnPress" true when it goes down, then "OnPress" false and
// "OnClick" when it lifts.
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

    // whether the touch is down (one camera handles it, as NGUI's first camera does for all)
    static bool mTouchDown;

    /// <summary>
    /// Whether the touch or mouse is over a menu object.
    /// </summary>
    public static bool isOverUI
    {
        get { return hoveredObject != null; }
    }

    void Update()
    {
        if (Input.touchCount == 0) return;
        Touch touch = Input.GetTouch(0);
        bool down = touch.phase != TouchPhase.Ended;
        if (down == mTouchDown && touch.phase != TouchPhase.Moved) return;
        mTouchDown = down;
        currentCamera = GetComponentInChildren<Camera>();
        currentTouchID = 0;
        lastTouchPosition = touch.position;
        if (touch.phase == TouchPhase.Began)
        {
            currentTouch = new MouseOrTouch();
            RaycastHit hit;
            hoveredObject = Physics.Raycast(currentCamera.ScreenPointToRay(touch.position), out hit) ? hit.collider.gameObject : null;
            if (hoveredObject != null) hoveredObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        }
        currentTouch.delta = touch.deltaPosition;
        currentTouch.pos = touch.position;
        if (touch.phase == TouchPhase.Ended && hoveredObject != null)
        {
            hoveredObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            hoveredObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            hoveredObject = null;
        }
    }
}
