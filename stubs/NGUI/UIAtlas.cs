// Stand-in for NGUI's UIAtlas: the sheet sprites come from; an atlas may hand over to a replacement atlas.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public UIAtlas replacement;
}
