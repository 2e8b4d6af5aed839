/// <summary>
/// One row of the guild level table: the experience a level needs and the place it adds when
/// reached.
/// </summary>
public class ClanLevel
{
	public int id;
	public int level;
	public int experience;
	public int place;
}
