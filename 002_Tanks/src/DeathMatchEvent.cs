/*
 * Deathmatch snapshot: battle count, place, top list and end time.
 */
using System.Collections.Generic;

public class DeathMatchEvent
{
	public int battles;

	public int place;

	public List<DeathMatchTop> top;

	public double endTime;
}
