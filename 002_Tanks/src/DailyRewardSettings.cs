/// <summary>
/// Daily reward settings; the length of rewards sets how far the claim index advances before it
/// wraps to zero.
/// </summary>
public class DailyRewardSettings
{
	public int[] rewards;

	public int[] timeMs;
}
