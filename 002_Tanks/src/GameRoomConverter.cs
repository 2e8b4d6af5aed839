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
        var obj = new GameRoom();
        
        obj.id = SafeCastInt(values, "id", null);//id
        obj.power = SafeCastInt(values, "p", null);//power
        obj.open = SafeCastBool(values, "o", null);//open
        obj.mapName = SafeCastString(values, "n", null);// mapName
        obj.maxPlayers = SafeCastInt(values, "mp", null);//maxPlayers
        obj.type = (MissionType) SafeCastInt(values, "mt", null);//type missiontype
        obj.missionId = SafeCastInt(values, "mi", null);// missionId
        obj.tier = SafeCastInt(values, "t", null);//tier
        obj.players = new List<UserBattleInfo>();
        Object[] _list = SafeCastObject<Object[]>(values, "pl", new Object[0]);//players
        foreach (var item in _list) obj.players.Add(CreateObject((Dictionary<string, Object>)item));
        
        return obj;
    }


    #region Protected methods

    protected UserBattleInfo CreateObject(Dictionary<string, Object> values)
    {
        var obj = new UserBattleInfo();

        //Server sides start at 1, local sides at 0
        obj.side = (_PlayerSide)(SafeCastInt(values, "s", null) - 1);
        obj.squadPower = SafeCastInt(values, "sp", null);
        obj.squadUnits = new List<UserUnit>();
        obj.squadCrews = new List<UserCrew> ();

        var units = ((Object[])values["uu"]) as Object[];
        
        foreach (var unit in units)
            obj.squadUnits.Add( (UserUnit)(new UserUnitConverter().ReadJson(null, (Dictionary<string, object>)unit)) );

        var crews = ((Object[])values["uc"]) as Object[];
        foreach (var cre in crews)
            obj.squadCrews.Add( (UserCrew)(new UserCrewConverter().ReadJson(null, (Dictionary<string, object>)cre)) );

        Object _up = values["up"];
        obj.userProfile = (UserProfile)(new UserProfileConverter()).ReadJson(null, (Dictionary<string, object>)_up);
        obj.hasAttackBonus = SafeCastBool(values, "hab", null);
        obj.hasDefenceBonus = SafeCastBool(values, "hdb", null);
        obj.rating = SafeCastInt(values, "r", null);

        return obj;
    }

    #endregion
}
