/*
 * Holds server settings in a static map keyed by Def and returns them cast to the caller's type.
 * FromJson must run first. It pairs the i-th Def value with the i-th element of the server data,
 * so the data's order must follow the enum's declaration order.
 */
using UnityEngine;
using System.Collections.Generic;

public class Settings {
    public Settings() {
    }

    private static Dictionary<Def, object> settings = new Dictionary<Def, object>();

    /// <summary>
    /// Throws if the key was never loaded or if T does not match the stored object. Numeric entries
    /// are stored as JSONObject and read through its n field.
    /// </summary>
    public static T Get<T>(Def def) {
        return (T)settings[def];   
    }

    /// <summary>
    /// Maps the current level 0–4 to the price of the next level (ClanBuySkillLvl1–5), truncated to
    /// int; any other level gives 0.
    /// </summary>
    public static int GetSkillPrice(int skillLevel)
    {
        switch (skillLevel)
        {
            case 0:
                return (int) Settings.Get<JSONObject>(Def.ClanBuySkillLvl1).n;                
            case 1:
                return (int)Settings.Get<JSONObject>(Def.ClanBuySkillLvl2).n;
            case 2:
                return (int)Settings.Get<JSONObject>(Def.ClanBuySkillLvl3).n;
            case 3:
                return (int)Settings.Get<JSONObject>(Def.ClanBuySkillLvl4).n;
            case 4:
                return (int)Settings.Get<JSONObject>(Def.ClanBuySkillLvl5).n;                          
        }
        return 0;
    }
        
    /// <summary>
    /// Replaces the whole map, so values from an earlier load are discarded.
    /// </summary>
    public static void FromJson(JSONObject data) {
        settings = new Dictionary<Def, object>();
        int i = 0;
        foreach (Def def in System.Enum.GetValues(typeof(Def))) {
            settings.Add(def, data[i]);
            i++;
        }       
    }
    
    public static int GetFuelPrice()
    {
        return (int) ((JSONObject)settings[Def.FuelPrice]).n;                
    }
}
