/// <summary>
/// Wraps a single name, set once by the constructor.
/// </summary>
public class ClanKick
{
	public string Name;

    public ClanKick(string name)
    {
    	Name = name;
    }
}
