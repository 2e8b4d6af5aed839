/*
 * Shows exactly one of two state objects: the selected one when true, the unselected one
 * otherwise.
 */
using UnityEngine;

public class StateButton : MonoBehaviour
{
	public GameObject selectedState;

	public GameObject unselectedState;

	public void Select(bool isSelected)
	{
		selectedState.SetActive(isSelected);
		unselectedState.SetActive(!isSelected);
	}
}
