/*
 * Server-supplied tournament configuration: weekly slot timetable and reward table.
 */
using System;
using System.Collections.Generic;
using Tanks;

public class TournamentSettings
{
	/// <summary>
	/// Keyed by weekday. TournamentService reads each entry's Value1 as start hour and Value3 as
	/// duration in minutes.
	/// </summary>
	public Dictionary<DayOfWeek, List<DataHolder<int, int, int>>> timeTable;
	public DataHolder<int, int, List<Bonus>>[] rewards;
}
