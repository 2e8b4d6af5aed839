/*
 * Converter that deserializes a Json object (dictionary) with string key names holding numbers
 * into a dictionary having Int32 keys and Int32 values.
 */
using System;
using System.Collections.Generic;

[System.SerializableAttribute()]
public class IntKeyDictionaryConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Dictionary<int, int>)
            || type == typeof(SortedDictionary<int, int>);
    }

    public override Object ReadJson(Type type, Dictionary<string, Object> values)
    {
        IDictionary<int, int> result = type == typeof(SortedDictionary<int, int>)
            ? (IDictionary<int, int>)new SortedDictionary<int, int>()
            : new Dictionary<int, int>();
        foreach (var kp in values)
            result.Add(Convert.ToInt32(kp.Key), Convert.ToInt32(kp.Value));
        return result;
    }
}
