/*
 * Holds one battle room: whether it is open, its power, mission type and id, and the players in
 * it.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class GameRoom
    {
        public int id;
        public bool open;
        public int power;
        public string mapName;
        public int maxPlayers;
        public MissionType type;
        public int missionId;
        public int tier;

        // List of played team
        public List<UserBattleInfo> players;

        public GameRoom () 
    	{}
        
        /// <summary>
        /// This constructor leaves mapName, maxPlayers and tier at their defaults. It stores the
        /// given players list itself, so later changes to that list show up in the room.
        /// </summary>
        public GameRoom(int id, bool open, int power, MissionType type, int missionId, List<UserBattleInfo> players)
        {
            this.id = id;
            this.open = open;
            this.power = power;
            this.type = type;
            this.missionId = missionId;
            this.players = players;
        }
    }
}
