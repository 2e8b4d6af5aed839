/*
 * Shows one encounter action: its localized name, a requirements text built from every handler of
 * the action, and an optional click callback.
 */
using System;
using System.Text;
using UnityEngine;

public class EventMapEncounterActionRenderer : MonoBehaviour {
	public UISprite icon;
	public UILabel  labelAction;
	public UILabel  labelRequired;


	private Action onClick;

	public void SetData(EncounterAction encounterAction, Action onClick = null)
	{
		labelAction.text = Localization.Get(encounterAction.actionKey);
		labelRequired.text = GetRequirements(encounterAction.ListActionHandlers());
		this.onClick = onClick;
	}

	private string GetRequirements(System.Collections.Generic.List<IEncounterHandler> actionHandlers)
	{
		var sb = new StringBuilder();
		foreach (var actionHandler in actionHandlers)
		{
			var requirements = actionHandler.GetRequirements();
			foreach (var item in requirements)
			{
				// Zero-count requirements are skipped. Each kept one adds a line "type:num" ending
				// in a newline, so a requirement with num 3 prints its type, a colon, then 3.
				if (item.num == 0)continue;
				sb.Append(item.type).Append(':').Append(item.num).Append('\n');
			}
		}
		return sb.ToString();
	}

	private void OnClick()
	{
		if (onClick != null) onClick();
	}
}
