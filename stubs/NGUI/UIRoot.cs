// Stand-in for NGUI's UIRoot: the top of a menu hierarchy, holding the height range the menus are scaled to.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}
