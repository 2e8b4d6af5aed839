/*
 * Selection context for event missions that turns on HP use and excludes tanks the event service
 * marks dead.
 */
using System.Linq;
using UnityEngine;

public class EventContext : SelectionContext
{
	private const int MAX_TANKS = 5;

	public EventContext()
	{
		useHp = true;
	}

	public override bool IsTankAvailable (Tanks.HangarUnit tank)
	{
		// The mission checked is the value of the first pair listed by the event service.
		return tank != null && tank.AvailableForSelection && !EventService.Instance.IsDead(EventService.Instance.ListUserMissionEvents().FirstOrDefault().Value, tank.id, Tanks.Heap.eventCellIndex);
	}

	public int GetMaxTanks()
	{
		return MAX_TANKS;
	}

	public int GetFuelCost()
	{
		return Tanks.Heap.currentNewMission.cost;
	}

	public bool CanSetPowerUp()
	{
		return true;
	}
}
