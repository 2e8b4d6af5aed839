/*
 * Leaderboard reply holding top lists for clans, arena battles, tournament divisions and
 * deathmatches, plus single clan and battle entries.
 */
using System.Collections.Generic;

public class TopRequestResult
{
	public List<Clan> clans;

	public List<UserBattle> battles;

	public List<TournamentDivisionTop> tournaments;

	public List<DeathMatchTop> deathmatches;

	public Clan clan;

	public UserBattle battle;
}
