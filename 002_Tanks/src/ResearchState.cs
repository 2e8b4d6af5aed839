/*
 * Where a vehicle or upgrade stands in the research tree.
 */
public enum ResearchState
{
    None = 0,
    Available = 1,
    Researching = 2,
    Researched = 3
}
