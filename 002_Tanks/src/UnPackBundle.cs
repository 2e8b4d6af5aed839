/// <summary>
/// An empty class with no members or behavior of its own.
/// </summary>
public class UnPackBundle {

}
