/// <summary>
/// Plain data for one guild member, as filled from GetClanPlayers replies.
/// </summary>
public class ClanMember
{
	public int id;
	public string name;
	public int level;
	public int position;
	public double lastLogin;
	public int victories;
	public int power;
	public bool isOnline;
}
