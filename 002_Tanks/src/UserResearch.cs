/// <summary>
/// Record linking a user, unit and upgrade with a research time.
/// </summary>
public class UserResearch
{
	public int id;
	public int userId;
	public int unitId;
	public int upgradeId;
	public double time;
}
