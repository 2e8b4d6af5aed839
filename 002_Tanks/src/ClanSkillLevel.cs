/// <summary>
/// One skill-level row, looked up by index and level in GetSkillLevelSettings.
/// </summary>
public class ClanSkillLevel
{
	public int id;
	public int index;
	public int level;
	public int clanLevel;
	public int money;
}
