/*
 * Sets the UIRoot height fixed to Heap.SIZE_WIDTH scaled by the screen's aspect ratio, height over
 * width, so the virtual width stays constant.
 */
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
public class ScreenResolution : MonoBehaviour
{
    void Start()
    {
        int maxSizeWidth = (int) (Tanks.Heap.SIZE_WIDTH/Screen.width*Screen.height);
        UIRoot uiRoot = GetComponent<UIRoot>();
        uiRoot.minimumHeight = maxSizeWidth;
        uiRoot.maximumHeight = maxSizeWidth;
    }
}
