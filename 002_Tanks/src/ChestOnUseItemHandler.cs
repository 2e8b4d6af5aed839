/*
 * Grants the bonuses the server sent for this handler and records them for the caller.
 */
using System;
using System.Collections.Generic;
using Tanks;

public class ChestOnUseItemHandler : AbstractOnUseItemHandler<object>
{
	public ChestOnUseItemHandler(string parametrs)
	{
	}

	public override void Process(User user, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult)
	{
		// The payload is a JSON array of Bonus. Each bonus is applied, then the array is stored
		// under this handler's Type. A null buffer or a missing or empty entry does nothing.
		if (responseBuffer != null && responseBuffer.TryGetValue(GetId(), out string value) && !string.IsNullOrEmpty(value))
		{
			Bonus[] bonuses = JsonHelper.JsonTo<Bonus[]>(value);
			foreach (Bonus bonus in bonuses)
			{
				user.AddNowBonus(bonus);
			}
			handlersResult.Add(GetType(), bonuses);
		}
	}
}
