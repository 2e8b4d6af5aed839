/*
 * Builds an UpgradeConfig by indexing the dictionary directly: the scalar fields first, then
 * twelve upgrade slots, each read from a uN type key and a vN value key. Every key must be present
 * or KeyNotFoundException is thrown, and a null value becomes 0 through Convert.
 */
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
        var config = new UpgradeConfig();
        config.id = Convert.ToInt32(values["i"]);//id
        // Tier comes from "r", not "t"; "t" holds the tank type, which is cast to TankType.
        config.tier = Convert.ToInt32(values["r"]);//tier
        config.type = (TankType) Convert.ToInt32(values["t"]);//type
        config.components = Convert.ToInt32(values["c"]);//components
        config.money = Convert.ToInt32(values["m"]);//money
        config.parts = Convert.ToInt32(values["p"]);//parts
        config.goldPerMinute = Convert.ToDouble(values["gpm"]);//goldPerMinute
        // Slots are appended in order from u1 to u12, so list index 0 holds slot 1 and index 11
        // holds slot 12. Each value is narrowed from double to float, so 0.1, for example, is
        // stored as the nearest float, about 0.1000000015.
        config.upgrades = new List<DataHolder<UpgradeType,float>>();
        // Each upgrade type is an enum cast with no check, so an integer with no named UpgradeType
        // member is kept as it is.
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u1"]), (float) Convert.ToDouble(values["v1"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u2"]), (float) Convert.ToDouble(values["v2"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u3"]), (float) Convert.ToDouble(values["v3"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u4"]), (float) Convert.ToDouble(values["v4"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u5"]), (float) Convert.ToDouble(values["v5"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u6"]), (float) Convert.ToDouble(values["v6"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u7"]), (float) Convert.ToDouble(values["v7"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u8"]), (float) Convert.ToDouble(values["v8"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u9"]), (float) Convert.ToDouble(values["v9"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u10"]), (float) Convert.ToDouble(values["v10"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u11"]), (float) Convert.ToDouble(values["v11"])));
        config.upgrades.Add(new DataHolder<UpgradeType, float>((UpgradeType) Convert.ToInt32(values["u12"]), (float) Convert.ToDouble(values["v12"])));
        return config;
    }

}
