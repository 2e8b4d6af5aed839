/// <summary>
/// Response of the battle-confirm query, holding only the target user id.
/// </summary>
public class ConfirmedBattleRequestResult
{
	public int toUserId;

	public ConfirmedBattleRequestResult()
	{

	}
}
