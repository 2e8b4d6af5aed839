using System;
using System.Collections.Generic;
using Tanks;

[System.SerializableAttribute()]
public class UpgradeConfigConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(UpgradeConfig);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        var obj = new UpgradeConfig();
        obj.id = Convert.ToInt32(values["i"]);//id
        obj.tier = Convert.ToInt32(values["r"]);//tier
        obj.type = (TankType) Convert.ToInt32(values["t"]);//type
        obj.components = Convert.ToInt32(values["c"]);//components
        obj.money = Convert.ToInt32(values["m"]);//money
        obj.parts = Convert.ToInt32(values["p"]);//parts
        obj.goldPerMinute = Convert.ToDouble(values["gpm"]);//goldPerMinute
        obj.upgrades = new List<DataHolder<UpgradeType,float>>();
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u1"]), (float) Convert.ToDouble(values["v1"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u2"]), (float) Convert.ToDouble(values["v2"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u3"]), (float) Convert.ToDouble(values["v3"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u4"]), (float) Convert.ToDouble(values["v4"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u5"]), (float) Convert.ToDouble(values["v5"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u6"]), (float) Convert.ToDouble(values["v6"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u7"]), (float) Convert.ToDouble(values["v7"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u8"]), (float) Convert.ToDouble(values["v8"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u9"]), (float) Convert.ToDouble(values["v9"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u10"]), (float) Convert.ToDouble(values["v10"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u11"]), (float) Convert.ToDouble(values["v11"])));
        obj.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u12"]), (float) Convert.ToDouble(values["v12"])));
        return obj;
    }

}
