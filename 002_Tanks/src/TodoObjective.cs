/// <summary>
/// Per-objective settings: the target step count and the points each step earns.
/// </summary>
public class TodoObjective {
	public int id;
	public int todoId;
	public int points;
	public int count;
}
