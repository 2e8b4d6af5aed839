/// <summary>
/// Records who sent and who received an invite; IsSender and IsReceiver compare a user id to each.
/// </summary>
public class TournamentInvite
{
	public int fromUserId;
	public int toUserId;
	public string name;

	public TournamentInvite()
	{

	}

	public bool IsSender(int userId)
	{
		return userId == fromUserId;
	}

	public bool IsReceiver(int userId)
	{
		return userId == toUserId;
	}
}
