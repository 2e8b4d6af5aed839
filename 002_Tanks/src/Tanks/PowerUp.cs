/*
 * Describes a battle booster: identity, category, timing, stat bonuses, bomb data, prices, tier
 * and level. One constructor builds a record from raw row values: it casts integer codes to enums,
 * looks up the bomb shell through Query.instance, derives category from the name, and then derives
 * buff category from category. The other constructor clones every field of a stored booster that
 * Query.instance picks by type. GetIcon reuses the category string as the icon key.
 */
using System;
using UnityEngine;

namespace Tanks
{
	public class PowerUp
	{
		public int id;
		public string name;
		
		public PowerUpType type;
		
		/// <summary>
		/// Part of name before its last underscore; for example, name "repair_3" gives "repair".
		/// </summary>
		public string category;
		/// <summary>
		/// Always derived from category, never passed in.
		/// </summary>
		public PowerUpBuffCategory buffCategory;
		
		public PowerUpActivation activation;
		
		public int cooldown;
		public int workingTime;
		public float frontArmor;
		public float backArmor;
		public float rightArmor;
		public float maxHP;
		public float speed;
		public float reloadDuration;
		public float piercing;
		public float minAccuracy;
		public float maxAccuracy;
		public float visibilityRadius;
		public float range;
		public float minDamageShell;
		public float maxDamageShell;
		
		//Для бомбы//
		public int bombNum;
		/// <summary>
		/// Looked up from the bomb id during construction, so Query.instance must already be able
		/// to serve shells.
		/// </summary>
		public ShellShop bombIdShell;
		//Для бомбы//
		
		public float money;
		public float gold;
		
		/// <summary>
		/// Filled from the constructor argument clas.
		/// </summary>
		public int tier;
		public int level;
		
		public bool forSale;

    /// <summary>
    /// Chooses stored booster 15 for Exploring and booster 0 for every other type. It then copies
    /// all fields, including the already derived category and buffCategory, so no name parsing
    /// happens here.
    /// </summary>
    public PowerUp(PowerUpType powerUpType)
    {
      PowerUp source;
      switch (powerUpType)
      {
        case PowerUpType.Exploring:
          source = Query.instance.GetPowerUp(15);
          break;
        default:
          source = Query.instance.GetPowerUp(0);
          break;
      }
      this.id = source.id;
      this.name = source.name;
      this.type = source.type;
      this.activation = source.activation;
      this.category = source.category;
      this.buffCategory = source.buffCategory;
      this.cooldown = source.cooldown;
      this.workingTime = source.workingTime;
      this.bombNum = source.bombNum;
      this.bombIdShell = source.bombIdShell;
      this.frontArmor = source.frontArmor;
      this.backArmor = source.backArmor;
      this.rightArmor = source.rightArmor;
      this.maxHP = source.maxHP;
      this.speed = source.speed;
      this.reloadDuration = source.reloadDuration;
      this.piercing = source.piercing;
      this.minAccuracy = source.minAccuracy;
      this.maxAccuracy = source.maxAccuracy;
      this.visibilityRadius = source.visibilityRadius;
      this.range = source.range;
      this.minDamageShell = source.minDamageShell;
      this.maxDamageShell = source.maxDamageShell;
      this.money = source.money;
      this.gold = source.gold;
      this.tier = source.tier;
      this.forSale = source.forSale;
      this.level = source.level;
    }

		public PowerUp(int id, string name, int type, int activation, int cooldown, int workingTime, int bombNum, int bombId, float frontArmor, float backArmor, float rightArmor, float maxHP, float speed, float reloadDuration, float piercing, float minAccuracy, float maxAccuracy, float visibilityRadius, float range, float minDamageShell, float maxDamageShell, float money, float gold, int clas, bool forSale, int level)
		{
			this.id = id;
			this.name = name;
			// Integer codes are cast without a range check; a value the enum does not name is kept
			// as it is.
			this.type = (PowerUpType) type;
			this.activation = (PowerUpActivation) activation;
			
			// If name has no underscore, LastIndexOf returns -1 and Substring throws
			// ArgumentOutOfRangeException; a name that starts with an underscore gives an empty
			// category.
			category = name.Substring(0, name.LastIndexOf("_"));
			// Runs only after category is set, because GetBuffCategory switches on it.
			buffCategory = GetBuffCategory();
			
			this.cooldown = cooldown;
			this.workingTime = workingTime;
			
			//Для бомбы//
			this.bombNum = bombNum;
			this.bombIdShell = Query.instance.GetShellShop(bombId);
			//Для бомбы//
			
			this.frontArmor = frontArmor;
			this.backArmor = backArmor;
			this.rightArmor = rightArmor;
			this.maxHP = maxHP;
			this.speed = speed;
			this.reloadDuration = reloadDuration;
			this.piercing = piercing;
			this.minAccuracy = minAccuracy;
			this.maxAccuracy = maxAccuracy;
			this.visibilityRadius = visibilityRadius;
			this.range = range;
			this.minDamageShell = minDamageShell;
			this.maxDamageShell = maxDamageShell;

			this.money = money;
			this.gold = gold;
			this.tier = clas;
			
			this.forSale = forSale;
			this.level = level;
		}
		
		public string GetIcon()
		{
			return category;
		}
		
		/// <summary>
		/// Maps single and mass variants to one buff category; for example, "massspeed" and "speed"
		/// both give Fuel. Any category not listed, including an empty one, gives Default.
		/// </summary>
		private PowerUpBuffCategory GetBuffCategory()
		{
			PowerUpBuffCategory powerUpBuffCategory = PowerUpBuffCategory.Default;
			
			switch (category)
			{
			case "repair":
			case "massrepair":
				powerUpBuffCategory = PowerUpBuffCategory.Repair;
				break;
			
			case "speed":
			case "massspeed":
				powerUpBuffCategory = PowerUpBuffCategory.Fuel;
				break;
			
			case "reload":
			case "instantreload":
				powerUpBuffCategory = PowerUpBuffCategory.Reload;
				break;
			
			case "addarmor":
				powerUpBuffCategory = PowerUpBuffCategory.Shield;
				break;
			
			case "superration":
				powerUpBuffCategory = PowerUpBuffCategory.Ration;
				break;
			
			case "sniper":
				powerUpBuffCategory = PowerUpBuffCategory.Sniper;
				break;
			
			case "pierceammo":
				powerUpBuffCategory = PowerUpBuffCategory.Piercing;
				break;
			
			case "superbinocul":
				powerUpBuffCategory = PowerUpBuffCategory.Binocul;
				break;
			}
			
			return powerUpBuffCategory;
		}
	}
}
