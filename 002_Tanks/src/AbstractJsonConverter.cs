/*
 * Base of the game's JSON converters. The server sends objects with short key names; a converter
 * reads them from the dictionary the JSON reader hands over. The SafeCast helpers return the value
 * under a key converted to the wanted type, or the given default (or the type's default) when the
 * key is missing or null. A converter that only reads gets a WriteJson that writes the object's
 * public fields under their own names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;

[System.SerializableAttribute()]
public abstract class AbstractJsonConverter : JsonConverter
{
    public override Dictionary<string, object> WriteJson(Type type, object value)
    {
        var map = new Dictionary<string, object>();
        if (value == null)
        {
            return map;
        }
        foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            map.Add(field.Name, field.GetValue(value));
        }
        return map;
    }

    protected static bool TryGetValue(Dictionary<string, object> values, string key, out object value)
    {
        value = null;
        return values != null && values.TryGetValue(key, out value) && value != null;
    }

    /// <summary>
    /// Whether the key is present; its value (which may be null) comes out.
    /// </summary>
    protected bool GetValueByKey(Dictionary<string, object> values, string key, out object value)
    {
        value = null;
        return values != null && values.TryGetValue(key, out value);
    }

    protected int SafeCastInt(Dictionary<string, object> values, string key, int? defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return defaultValue ?? 0;
        }
        return Convert.ToInt32(value);
    }

    protected long SafeCastLong(Dictionary<string, object> values, string key, long? defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return defaultValue ?? 0L;
        }
        return Convert.ToInt64(value);
    }

    protected double SafeCastDouble(Dictionary<string, object> values, string key, double? defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return defaultValue ?? 0.0;
        }
        return Convert.ToDouble(value);
    }

    /// <summary>
    /// Numbers count as true when they are not zero, as the server may send flags as 0 or 1.
    /// </summary>
    protected bool SafeCastBool(Dictionary<string, object> values, string key, bool? defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return defaultValue ?? false;
        }
        if (value is string)
        {
            string text = (string)value;
            int number;
            if (int.TryParse(text, out number))
            {
                return number != 0;
            }
            return bool.Parse(text);
        }
        return Convert.ToBoolean(value);
    }

    protected string SafeCastString(Dictionary<string, object> values, string key, string defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return defaultValue;
        }
        return Convert.ToString(value);
    }

    /// <summary>
    /// A list of numbers, sent either as a JSON array or as comma-separated text (with or without
    /// brackets); null when the key is missing.
    /// </summary>
    protected int[] SafeCastIntArray(Dictionary<string, object> values, string key)
    {
        object value;
        if (!TryGetValue(values, key, out value))
        {
            return null;
        }
        if (value is string)
        {
            string[] parts = ((string)value).Trim('[', ']', ' ').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] numbers = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = Convert.ToInt32(parts[i].Trim());
            }
            return numbers;
        }
        var list = new List<int>();
        foreach (object item in (System.Collections.IEnumerable)value)
        {
            list.Add(Convert.ToInt32(item));
        }
        return list.ToArray();
    }

    protected T SafeCastObject<T>(Dictionary<string, object> values, string key, T defaultValue)
    {
        object value;
        if (!TryGetValue(values, key, out value) || !(value is T))
        {
            return defaultValue;
        }
        return (T)value;
    }
}
