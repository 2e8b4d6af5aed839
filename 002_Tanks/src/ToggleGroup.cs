/*
 * Holds the toggles of one group and which of them is selected, and raises onChildSelected
 * whenever SelectedChild is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleGroup : MonoBehaviour
{
    public bool canBeNull;

    private Toggle selectedChild;

    List<Toggle> children = new List<Toggle>();

    public event System.Action<Toggle> onChildSelected;

    public Toggle SelectedChild
    {
        get { return selectedChild; }
        // Toggles outside children are ignored. Assigning B while A is selected sets A.Selected to
        // false, and A's setter then sets SelectedChild to null, firing onChildSelected(null).
        // After that, B is stored and onChildSelected(B) fires.
        set
        {
            if (value != null && !children.Contains(value))
            {
                return;
            }
            if (selectedChild != null)
            {
                selectedChild.Selected = false;
            }
            selectedChild = value;
            if (onChildSelected != null)
            {
                onChildSelected(value);
            }
        }
    }

    public void AddChild(Toggle child)
    {
        if (children.Contains(child))
        {
            return;
        }
        // A toggle belongs to one group at a time, so it is first removed from its current group.
        if (child.group != null)
        {
            child.group.RemoveChild(child);
        }
        children.Add(child);
        child.group = this;
    }

    public void RemoveChild(Toggle child)
    {
        if (!children.Contains(child))
        {
            return;
        }
        children.Remove(child);
        child.group = null;
    }
}
