/// <summary>
/// Arena state reply: squad, rating, sector, new log count, unclaimed best-level reward and bonus
/// expiry times compared against server time.
/// </summary>
public class BattleRequestResult
{
	public int newLogs;

	public int sector;

	public int[] squad;

	public double bestLvlReward;

	public int rating;

	public double attackBonusExpirationTime;

	public double defenseBonusExpirationTime;
}
