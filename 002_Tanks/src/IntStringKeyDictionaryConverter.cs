using System;
using System.Collections.Generic;

/// <summary>
/// Converter that deserializes a Json object (dictionary) with string key names
/// into a dictionary having Int32 keys.
/// </summary>
[System.SerializableAttribute()]
public class IntStringKeyDictionaryConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Dictionary<int, string>)
            || type == typeof(SortedDictionary<int, string>);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        IDictionary<int, string> result = type == typeof(SortedDictionary<int, string>)
            ? (IDictionary<int, string>)new SortedDictionary<int, string>()
            : new Dictionary<int, string>();
        foreach (var kp in values)
            result.Add(Convert.ToInt32(kp.Key), Convert.ToString(kp.Value));
        return result;
    }

}
