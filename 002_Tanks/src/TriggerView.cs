/// <summary>
/// Empty base type for the serializable views that the triggers' GetView returns.
/// </summary>
public class TriggerView
{
}
