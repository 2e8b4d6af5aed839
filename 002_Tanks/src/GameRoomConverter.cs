/*
 * Builds a GameRoom from a room dictionary, plus one UserBattleInfo for each entry in its "pl"
 * array through the protected CreateObject. CreateObject hands the squad's units, crews and
 * profile to new UserUnitConverter, UserCrewConverter and UserProfileConverter instances. Reading
 * one room therefore runs four converters.
 */
using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class GameRoomConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(GameRoom);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var room = new GameRoom();
        
        room.id = SafeCastInt(values, "id", null);//id
        room.power = SafeCastInt(values, "p", null);//power
        room.open = SafeCastBool(values, "o", null);//open
        room.mapName = SafeCastString(values, "n", null);// mapName
        room.maxPlayers = SafeCastInt(values, "mp", null);//maxPlayers
        room.type = (MissionType) SafeCastInt(values, "mt", null);//type missiontype
        room.missionId = SafeCastInt(values, "mi", null);// missionId
        room.tier = SafeCastInt(values, "t", null);//tier
        room.players = new List<UserBattleInfo>();
        // Every element of "pl" must be a Dictionary<string, Object>; any other element type
        // throws InvalidCastException at the cast.
        Object[] rawPlayers = SafeCastObject<Object[]>(values, "pl", new Object[0]);//players
        foreach (var item in rawPlayers) room.players.Add(CreateObject((Dictionary<string, Object>)item));
        
        return room;
    }


    #region Protected methods

    protected UserBattleInfo CreateObject(Dictionary<string, Object> values)
    {
        // A server side of 1 becomes local side 0, and a server side of 2 becomes 1.
        var battleInfo = new UserBattleInfo();

        //Server sides start at 1, local sides at 0
        battleInfo.side = (_PlayerSide)(SafeCastInt(values, "s", null) - 1);
        battleInfo.squadPower = SafeCastInt(values, "sp", null);
        battleInfo.squadUnits = new List<UserUnit>();
        battleInfo.squadCrews = new List<UserCrew> ();

        // Unlike "pl", the keys "uu", "uc" and "up" are read with the dictionary indexer, so each
        // must be present or a KeyNotFoundException ends the whole room read.
        var units = (Object[])values["uu"];
        
        foreach (var unit in units)
            battleInfo.squadUnits.Add( (UserUnit)(new UserUnitConverter().ReadJson(null, (Dictionary<string, object>)unit)) );

        var crews = (Object[])values["uc"];
        foreach (var crew in crews)
            battleInfo.squadCrews.Add( (UserCrew)(new UserCrewConverter().ReadJson(null, (Dictionary<string, object>)crew)) );

        Object rawProfile = values["up"];
        battleInfo.userProfile = (UserProfile)(new UserProfileConverter()).ReadJson(null, (Dictionary<string, object>)rawProfile);
        battleInfo.hasAttackBonus = SafeCastBool(values, "hab", null);
        battleInfo.hasDefenceBonus = SafeCastBool(values, "hdb", null);
        battleInfo.rating = SafeCastInt(values, "r", null);

        return battleInfo;
    }

    #endregion
}
