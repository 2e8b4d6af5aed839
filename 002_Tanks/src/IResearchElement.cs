/*
 * An element of the research tree (a vehicle or an upgrade): it shows one research and reports a
 * click on it.
 */
public interface IResearchElement
{
    UserResearch GetData();

    void OnClick();
}
