/*
 * Presentation helpers for items: a colour for each tier, an icon sprite name chosen by item type,
 * and a displayed value summed from item settings and on-use bonuses. Lookups go through
 * ItemService settings and the handlers each item lists.
 */
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

public class ItemHelper
{
	public static readonly int InstantConstruction = 600000;

	private static readonly Dictionary<int, Color> ItemColors = new Dictionary<int, Color>
	{
		{
			1,
			new Color32(111, 114, 69, byte.MaxValue)
		},
		{
			2,
			new Color32(144, 172, 181, byte.MaxValue)
		},
		{
			3,
			new Color32(227, 183, 75, byte.MaxValue)
		},
		{
			4,
			new Color(0.49019608f, 0.33333334f, 0.09803922f, 1f)
		},
		{
			5,
			new Color(0.33333334f, 0.6862745f, 0.7254902f, 1f)
		},
		{
			6,
			new Color(0.54901963f, 0.11764706f, 0.09803922f, 1f)
		},
		{
			7,
			new Color(0.50980395f, 0.7647059f, 0.33333334f, 1f)
		},
		{
			8,
			new Color(0.92156863f, 0.74509805f, 0.1764706f, 1f)
		}
	};

	/// <summary>
	/// Tiers 1 to 8 have fixed colours; any other tier, including 0 or a negative one, gets white.
	/// </summary>
	public static Color GetItemColorByTier(int itemTier)
	{
		if (!ItemColors.ContainsKey(itemTier))
		{
			return Color.white;
		}
		return ItemColors[itemTier];
	}

	public static string GetBonusImage(BonusType bonusType)
	{
		switch (bonusType)
		{
		case BonusType.Money:
			return "money_01";
		case BonusType.Parts:
			return "parts_01";
		default:
			return string.Empty;
		}
	}

	public static string GetImage(ItemParameters itemParameters)
	{
		switch (itemParameters.type)
		{
		case UserItem.Type.Construction:
			return (itemParameters.itemConfig.param >= InstantConstruction) ? "time_02" : "time_01";
		case UserItem.Type.EvolvePart:
		case UserItem.Type.Book:
		case UserItem.Type.Exp:
			return itemParameters.itemConfig.name + "_01";
		case UserItem.Type.Chest:
			return "component_chest_01";
		case UserItem.Type.OrderItem:
			return "order_01";
		case UserItem.Type.ShopItem:
		{
			ItemParameters shopItemParameters = null;
			// For shop items, param holds another item's id, and the icon is that item's name plus
			// "_01".
			ItemService.Instance.GetItemParametersByItemId(itemParameters.itemConfig.param, out shopItemParameters);
			return shopItemParameters != null ? shopItemParameters.itemConfig.name + "_01" : string.Empty;
		}
		case UserItem.Type.ResurrectTank:
			return "restore_kit_01";
		case UserItem.Type.PowerUp:
		{
			PowerUp powerUp = Query.instance.GetPowerUp(itemParameters.itemConfig.customId);
			return powerUp != null ? powerUp.GetIcon() : string.Empty;
		}
		default:
		{
			// Only the first handler counts. Its first bonus with a positive num decides the icon,
			// so money 0 with parts 5 shows "parts_01". With no handlers the result is empty.
			foreach (IOnUseItemHandler handler in itemParameters.ListOnUseHandlers())
			{
				if (!handler.ListBonus().Any((Bonus item) => item.num > 0))
				{
					return string.Empty;
				}
				Bonus bonus = handler.ListBonus().First((Bonus item) => item.num > 0);
				return GetBonusImage(bonus.type);
			}
			return string.Empty;
		}
		}
	}

	public static int GetValue(ItemParameters itemParameters)
	{
		int value = 0;
		// Shop items skip param because there it is an item id, not an amount. Example: param 10
		// with bonuses 100 and 5 gives 115.
		if (itemParameters.type != UserItem.Type.ShopItem)
		{
			value = itemParameters.itemConfig.param;
		}
		foreach (IOnUseItemHandler handler in itemParameters.ListOnUseHandlers())
		{
			foreach (Bonus bonus in handler.ListBonus())
			{
				value += bonus.num;
			}
		}
		return value;
	}
}
