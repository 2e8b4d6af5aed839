/*
 * Context whose fuel cost is the current mission's cost, or 0 with no mission.
 */
using UnityEngine;

public class RadarMissionContext : SelectionContext
{
	private const int MAX_TANKS = 5;

	public RadarMissionContext()
	{
		fuelCost = Tanks.Heap.currentNewMission == null ? 0 : Tanks.Heap.currentNewMission.cost;
	}
}
