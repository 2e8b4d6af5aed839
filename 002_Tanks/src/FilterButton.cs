/*
 * One selectable button in a FilterButtonsGroup: a click asks the group to select it, and the
 * group then toggles its selection sprite on or off.
 */
using UnityEngine;

public class FilterButton : MonoBehaviour
{
	public FilterButtonsGroup buttonsGroup;

	public UISprite selection;

	public string id;

	public bool selectionOnSelect = true;

	public bool selectionOnDeselect;

	private void OnClick()
	{
		buttonsGroup.SetSelected(this);
	}

	public void Select(bool value)
	{
		selection.gameObject.SetActive((!value) ? selectionOnDeselect : selectionOnSelect);
	}
}
