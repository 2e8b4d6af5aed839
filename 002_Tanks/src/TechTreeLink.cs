/// <summary>
/// Directed tech-tree edge from one integer node id to another.
/// </summary>
public class TechTreeLink
{ 
	public int source; 
	public int destination;
}
