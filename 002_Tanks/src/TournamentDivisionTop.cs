/// <summary>
/// One clan's place and points in a division ranking, with display fields.
/// </summary>
public class TournamentDivisionTop 
{
	public int clanId;
	public string clanLeaderName;
	public string clanLogo;
	public string clanName;
	public int place;
	public int points;

	public TournamentDivisionTop()
	{

	}
}
