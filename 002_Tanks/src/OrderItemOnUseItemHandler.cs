/// <summary>
/// Order items open exactly like chests, reusing the chest handler's response handling.
/// </summary>
public class OrderItemOnUseItemHandler : ChestOnUseItemHandler
{
	public OrderItemOnUseItemHandler(string parametrs) : base(parametrs)
	{
	}
}
