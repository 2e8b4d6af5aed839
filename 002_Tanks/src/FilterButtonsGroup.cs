/*
 * Keeps at most one child FilterButton selected and reports the chosen button's id through
 * onClickCallback. A selection can come from a button click, a child index or an id, and each of
 * these ends in SetSelected(FilterButton).
 */
using System;
using UnityEngine;

public class FilterButtonsGroup : MonoBehaviour
{
	private bool alreadyInUse;

	public FilterButton selectionActiveOnStart;

	private FilterButton last;

	public Action<string> onClickCallback;

	public void Awake()
	{
		// Skipped if SetSelected already ran before Awake, so the reset below does not wipe out an
		// earlier selection.
		if (!alreadyInUse)
		{
			FilterButton[] filterButtons = GetComponentsInChildren<FilterButton>(true);
			foreach (FilterButton filterButton in filterButtons)
			{
				filterButton.Select(false);
			}
			if ((bool)selectionActiveOnStart)
			{
				SetSelected(selectionActiveOnStart);
			}
		}
	}

	public void SetSelected(FilterButton button)
	{
		alreadyInUse = true;
		if (last != null)
		{
			last.Select(false);
		}
		last = button;
		last.Select(true);
		if (onClickCallback != null)
		{
			onClickCallback(button.id);
		}
	}

	public void SetSelected(int index)
	{
		// Indexes all child buttons, inactive ones included; an index outside that array throws.
		SetSelected(GetComponentsInChildren<FilterButton>(true)[index]);
	}

	public void SetSelected(string id)
	{
		FilterButton[] filterButtons = GetComponentsInChildren<FilterButton>(true);
		foreach (FilterButton filterButton in filterButtons)
		{
			// Only the first child whose id matches is selected; if no child matches, nothing
			// changes and no callback fires.
			if (filterButton.id.Equals(id))
			{
				SetSelected(filterButton);
				break;
			}
		}
	}
}
