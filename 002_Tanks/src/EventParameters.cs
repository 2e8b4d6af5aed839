/*
 * Carries the context of one event-map action: the target cell and unit, the mission event, the
 * callbacks to report back through, and the current time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventParameters
{
	public int cellIndex;

	public int userUnitId;

	public UserMissionEvent userMissionEvent;

	public Action<int> onOpenCell;

	public Action onBlockCells;

	public Action<List<int>> onUnblockCells;

	public Action<Dictionary<Type, object>> onEncounterActions;

	public string timeNow;
}
