/*
 * Arena tier configuration: league, place range, percentage and the daily bonuses that
 * ClaimBattleReward grants.
 */
using Tanks;

public class Battle
{
	public int id;

	public int league;

	public int fromPlace;

	public int toPlace;

	public int percentage;

	public Bonus[] dailyRewards;
}
