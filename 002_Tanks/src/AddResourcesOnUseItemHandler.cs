/*
 * Grants money and parts on use from a "money,parts" argument; for example, "100,5" adds 100 money
 * and 5 parts, and ListBonus reports both amounts.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class AddResourcesOnUseItemHandler : AbstractOnUseItemHandler<int[]>
{
	public AddResourcesOnUseItemHandler(string parametrs)
	{
		data = ParseParameters(parametrs);
	}

	public override void Process(User user, Dictionary<int, string> responseBuffer, Dictionary<Type, object> handlersResult)
	{
		user.AddMoney(data[0]);
		user.AddDetails(data[1]);
	}

	public override List<Bonus> ListBonus()
	{
		List<Bonus> bonuses = new List<Bonus>();
		bonuses.Add(new Bonus
		{
			num = data[0]
		});
		bonuses.Add(new Bonus
		{
			type = BonusType.Parts,
			num = data[1]
		});
		return bonuses;
	}

	private int[] ParseParameters(string parametrs)
	{
		// int.Parse throws on non-numeric text, and fewer than two fields throws on indexing; any
		// extra fields are ignored.
		string[] fields = parametrs.Split(',');
		return new int[2]
		{
			int.Parse(fields[0]),
			int.Parse(fields[1])
		};
	}
}
