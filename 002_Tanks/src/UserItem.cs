/*
 * One stack of items in the player's bag.
 */
using System;

public class UserItem
{
	public enum Type
	{
		None = 0,
		Resources = 1,
		Construction = 2,
		EvolvePart = 3,
		ShopItem = 4,
		ResurrectTank = 5,
		Chest = 6,
		OrderItem = 7,
		Book = 8,
		PowerUp = 9,
		Exp = 10
	}

	/// <summary>
	/// Entry id and key in the bag dictionary; itemId selects the settings shared by all stacks of
	/// that type.
	/// </summary>
	public int id;

	public int userId;

	public int itemId;

	public int amount;

	public UserItem()
	{
	}

	public UserItem(int userId, int id, int itemId, int amount)
	{
		this.userId = userId;
		this.id = id;
		this.itemId = itemId;
		this.amount = amount;
	}
}
