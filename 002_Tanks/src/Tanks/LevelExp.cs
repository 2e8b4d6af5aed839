/*
 * Holds one experience level's required experience with its gold and money rewards; the empty
 * constructor leaves every field zero.
 */
using UnityEngine;

namespace Tanks
{
	public class LevelExp
	{
		public int level;
		public int experience;
		public float gold;
		public float money;

		public LevelExp ()
		{
		}

		public LevelExp (int level, int experience, float gold, float money)
		{
			this.level = level;
			this.experience = experience;
			this.gold = gold;
			this.money = money;
		}
	}
}
