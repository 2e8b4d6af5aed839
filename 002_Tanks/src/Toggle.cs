/*
 * Selectable UI item that shows activeSprite while selected. When it belongs to a ToggleGroup, it
 * keeps the group's SelectedChild in step so that one member stays selected.
 */
using UnityEngine;

public class Toggle : MonoBehaviour
{
    public ToggleGroup group;

    public UIWidget activeSprite;

    public bool startsSelected;

    private bool selected;


    /// <summary>
    /// ApplySelection is called directly because the setter returns early when startsSelected is
    /// false, which would leave the sprite out of sync.
    /// </summary>
    void Start()
    {
        if (group != null)
        {
            group.AddChild(this);
        }
        Selected = startsSelected;
        ApplySelection();
    }

    void OnDestroy()
    {
        if (group != null)
        {
            group.RemoveChild(this);
        }
    }

    void OnClick()
    {
        if (!selected)
        {
            Selected = true;
        }
        else if (group == null || group.canBeNull)
        {
            // A selected toggle clears on click only when it has no group or its group allows an
            // empty selection.
            Selected = false;
        }
    }

    public bool Selected
    {
        get
        {
            return selected;
        }

        set
        {
            // This equality check ends the mutual calls between this setter and
            // ToggleGroup.SelectedChild.
            if (selected == value)
            {
                return;
            }
            selected = value;
            ApplySelection();
            if (group != null)
            {
                if (value)
                {
                    group.SelectedChild = this;
                }
                else if (group.SelectedChild == this)
                {
                    group.SelectedChild = null;
                }
            }
        }
    }

    void ApplySelection()
    {
        if (activeSprite != null)
        {
            activeSprite.gameObject.SetActive(selected);
        }
    }
}
