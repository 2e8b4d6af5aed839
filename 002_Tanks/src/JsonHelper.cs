/*
 * Wraps the JsonFx reader and writer with one shared settings object each, so every call uses the
 * same custom type converters, registered once in the static constructor. ToJson turns any value
 * into a string and JsonTo reads a string back as the requested type. The class also keeps a table
 * from class name to type for the map trigger view classes, filled in the same static constructor,
 * so that a trigger type can be found from its name.
 */
using System.Text;
using Pathfinding.Serialization.JsonFx;
using Pathfinding.Serialization;
using System.Collections.Generic;

public class JsonHelper
{
    /// <summary>
    /// Text of an empty JSON object; it is a plain static field, not a constant, so any code can
    /// reassign it.
    /// </summary>
    public static string EmptyParameters = "{}";
    /// <summary>
    /// Both settings objects are shared by every ToJson and JsonTo call, so a converter added to
    /// one of them changes how that type is handled everywhere.
    /// </summary>
    private static readonly JsonWriterSettings JsonWriterSettings = new JsonWriterSettings();
    private static readonly JsonReaderSettings JsonReaderSettings = new JsonReaderSettings();

    /// <summary>
    /// Runs once, before the class is first used. The reader gets many converters but the writer
    /// only VectorConverter and BattleResultStatConverter, so every other converter listed here
    /// affects reading alone.
    /// </summary>
    static JsonHelper()
    {
        JsonReaderSettings.AddTypeConverter(new UserConverter());
        JsonReaderSettings.AddTypeConverter(new UserProfileConverter());
        JsonReaderSettings.AddTypeConverter(new ClanConverter());
        JsonReaderSettings.AddTypeConverter(new ClanMemberConverter());
        JsonReaderSettings.AddTypeConverter(new UserUnitConverter());
        JsonReaderSettings.AddTypeConverter(new PurchaseResultConverter());
        JsonReaderSettings.AddTypeConverter(new SimpleRadarConverter());
        JsonReaderSettings.AddTypeConverter(new GlobalMapStateConverter());
        JsonReaderSettings.AddTypeConverter(new UserBattleLogConverter());
        JsonReaderSettings.AddTypeConverter(new UserCrewConverter());
        JsonReaderSettings.AddTypeConverter(new CrewConverter());
        JsonReaderSettings.AddTypeConverter(new SkillsConverter());
        JsonReaderSettings.AddTypeConverter(new VectorConverter());
        JsonReaderSettings.AddTypeConverter(new FriendListConverter());
        JsonReaderSettings.AddTypeConverter(new UserMarketConverter());
        JsonReaderSettings.AddTypeConverter(new UserBattleRewardConverter());
        JsonReaderSettings.AddTypeConverter(new GameRoomConverter());
        JsonReaderSettings.AddTypeConverter(new IntStringKeyDictionaryConverter());
        JsonReaderSettings.AddTypeConverter(new IntKeyDictionaryConverter());
        JsonReaderSettings.AddTypeConverter(new TournamentParticipantConverter());
        JsonReaderSettings.AddTypeConverter(new BattleResultStatConverter());
        JsonReaderSettings.AddTypeConverter(new UserResearchConverter());
        JsonReaderSettings.AddTypeConverter(new TechTreeLinkConverter());
        JsonReaderSettings.AddTypeConverter(new UpgradeConfigConverter());
        JsonReaderSettings.AddTypeConverter(new UserActionConverter());
        JsonReaderSettings.AddTypeConverter(new ActionConverter());
        JsonReaderSettings.AddTypeConverter(new UserBattleConverter());
        JsonReaderSettings.AddTypeConverter(new BattleRequestResultConverter());
        JsonWriterSettings.AddTypeConverter(new VectorConverter());
        JsonWriterSettings.AddTypeConverter(new BattleResultStatConverter());

        // triggerWrapper is declared further down, but its field initializer runs before this
        // constructor body, so the dictionary already exists here. Keys are the short type Name
        // without the namespace, and Dictionary.Add throws on a duplicate key, so each class can
        // be registered only once.
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerObjectView).Name, typeof(Assets.Scripts.MapTriggers.TriggerObjectView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerUnitView).Name, typeof(Assets.Scripts.MapTriggers.TriggerUnitView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerObjectTurretTowerView).Name, typeof(Assets.Scripts.MapTriggers.TriggerObjectTurretTowerView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerZoneView).Name, typeof(Assets.Scripts.MapTriggers.TriggerZoneView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.SpawnUnitBoxView).Name, typeof(Assets.Scripts.MapTriggers.SpawnUnitBoxView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerMilitaryBaseView).Name, typeof(Assets.Scripts.MapTriggers.TriggerMilitaryBaseView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerBaseDestroyerView).Name, typeof(Assets.Scripts.MapTriggers.TriggerBaseDestroyerView));
        triggerWrapper.Add(typeof(Assets.Scripts.MapTriggers.TriggerIDView).Name, typeof(Assets.Scripts.MapTriggers.TriggerIDView));
    }

    /// <summary>
    /// Each call makes a new JsonWriter over a new StringBuilder and returns the text it wrote;
    /// only the settings object is shared between calls.
    /// </summary>
    public static string ToJson<T>(T data)
    {
        var sb = new StringBuilder();
        var jw = new JsonWriter(sb, JsonWriterSettings);
        jw.Write(data);
        return sb.ToString();
    }

    public static T JsonTo<T>(string data)
    {
        // Null or empty input returns default(T), which is null for reference types and zero or
        // false for value types, without any parsing.
        if (string.IsNullOrEmpty(data)) return default(T);
        var reader = new JsonReader(data, JsonReaderSettings);
        // Deserialize takes a Type and returns object, so the result is cast to T, and that cast
        // throws InvalidCastException when the object returned is not a T.
        var o = reader.Deserialize(typeof(T));
        return (T)o;
    }

    /// <summary>
    /// Puts left and right around data: WrapString("a", "[", "]") gives "[a]", and a null part is
    /// formatted as an empty string.
    /// </summary>
    public static string WrapString(string data, string left, string right)
    {
        return string.Format("{0}{1}{2}", left, data, right);
    }

    /// <summary>
    /// Public and mutable, so other code can add entries; the static constructor fills it with the
    /// trigger view types.
    /// </summary>
    public static Dictionary<string, System.Type> triggerWrapper = new Dictionary<string, System.Type>();

    public static System.Type GetTriggerType(string className)
    {
        // Uses the indexer, so a name that is not registered throws KeyNotFoundException instead
        // of returning null.
        return triggerWrapper[className];
    }
}
