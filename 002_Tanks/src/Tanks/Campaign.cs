/*
 * Holds one campaign mission (episode) with its entry rules and rewards. The rules are the
 * required level, unit limit, unit power, fuel cost and opened zone. The mission has up to three
 * reward slots, each with a bonus type, an amount and an item id. The constructor turns the
 * server's raw integers into the enums the client uses.
 */
namespace Tanks
{
	public class Campaign
	{
		public int id;
		public int campaign;
		public int episode;
		public string episodeName;
		public ServerDifficulty difficulty;
		public int requiredLevel;
		public int maxUnits;
		public BonusType reward1;
		public int reward1Num;
		public int reward1Item;
		public BonusType reward2;
		public int reward2Num;
		public int reward2Item;
		public BonusType reward3;
		public int reward3Num;
		public int reward3Item;
		public int unitPower;
		/// <summary>
		/// The constructor never sets this field, so it stays false until the caller assigns it.
		/// </summary>
		public bool IsAvailable;
		public int zoneOpen;
		public int fuelCost;
		
		/// <summary>
		/// In this parameter order, reward1Item through reward3Item come after UnitPower, not next
		/// to their reward numbers. Callers must keep that order.
		/// </summary>
		public Campaign(int id, int campaign, int episode, string episodeName, int difficulty, int requiredLevel, int maxUnits,
		int reward1, int reward1Num, int reward2, int reward2Num, int reward3, int reward3Num, int UnitPower, int reward1Item,
		int reward2Item, int reward3Item, int zoneOpen, int fuelCost)
		{
			this.id = id;
			this.campaign = campaign;
			this.episode = episode;
			this.episodeName = episodeName;
			// The integer is cast with no range check, so a number that is not a named
			// ServerDifficulty is kept as a value with no name. The same holds for the three
			// BonusType casts.
			this.difficulty = (ServerDifficulty)difficulty;
			this.requiredLevel = requiredLevel;
			this.maxUnits = maxUnits;
			this.reward1 = (BonusType)reward1;
			this.reward1Num = reward1Num;
			this.reward1Item = reward1Item;
			this.reward2 = (BonusType)reward2;
			this.reward2Num = reward2Num;
			this.reward2Item = reward2Item;
			this.reward3 = (BonusType)reward3;
			this.reward3Num = reward3Num;
			this.reward3Item = reward3Item;
			this.unitPower = UnitPower;
			this.zoneOpen = zoneOpen;
			this.fuelCost = fuelCost;
		}
	}
}
