/// <summary>
/// One deathmatch leaderboard row: player, place, battles, level and clan display data.
/// </summary>
public class DeathMatchTop
{
	public int userId;

	public string playerName;

	public int place;

	public int battles;

	public int lvl;

	public string clanLogo;

	public string clanName;
}
