using System;
using System.Collections.Generic;

/// <summary>
/// This converter is a "wrapper" of the server-returned global map state and
/// server's status response as well.
/// </summary>
[System.SerializableAttribute()]
public class GlobalMapStateConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(GlobalMapStateRequestResult);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        List<NewMission> missions = new List<NewMission>();
        int status = 0;

        Object[] _list = SafeCastObject<Object[]>(values, "data", new Object[0]);
        foreach (var item in _list)
            missions.Add(CreateObject((Dictionary<string, Object>)item));

        status = SafeCastInt(values, "sc", null);

        return new GlobalMapStateRequestResult(missions, status);
    }

    protected NewMission CreateObject(Dictionary<string, Object> values)
    {
        var obj = new NewMission();
        
        obj.id = SafeCastInt(values, "id", null);//id
        obj.missionId = SafeCastInt(values, "mid", null);//missionId
        obj.name = SafeCastString(values, "nm", null);//name
        obj.cost = SafeCastInt(values, "c", null);//cost
        obj.map = SafeCastString(values, "map", null);//map
        obj.type = (MissionType) SafeCastInt(values, "tp", null);//type
        obj.money = SafeCastDouble(values, "m", null);//money
        obj.difficulty = SafeCastInt(values, "d", null);//difficulty
        obj.power1 = SafeCastInt(values, "p1", null);//power1
        obj.power1num = SafeCastInt(values, "p1n", null);//power1num
        obj.pPoints = SafeCastInt(values, "pp", null);//pPoints
        obj.resPoints = SafeCastInt(values, "rp", null);//resPoints
        obj.exp = SafeCastInt(values, "exp", null);//exp
        obj.mult = SafeCastInt(values, "mul", null);//mult
        obj.unitPower = SafeCastInt(values, "up", null);//unitPower
        obj.viewed = SafeCastBool(values, "vw", null);//viewed
        obj.itemId = SafeCastInt(values, "ci", null);//comboId
        obj.itemCnt = SafeCastInt(values, "cc", null);//itemCnt
        obj.userZone = SafeCastInt(values, "uz", null);//userZone
        return obj;
    }

}
