/*
 * Holds one friend entry as the client shows it: user and social ids, level, rating, tier, clan,
 * activity and picture. It has no logic.
 */
namespace Tanks
{
    public class Friend
	{
		public int userId;
		public int level;
		public string socialId;
		public string name;
		public int rating;
		public int tier;
		public int clan_id;
		public string clan_name;
		public int days;
		public int activity;
		public string pic;
        public string clan_logo;
    }
}
