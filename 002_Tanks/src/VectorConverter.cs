/*
 * Reads and writes engine vectors as objects with x, y (and z) numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.SerializableAttribute()]
public class VectorConverter : AbstractJsonConverter
{
    public override bool CanConvert(Type type)
    {
        return type == typeof(Vector3) || type == typeof(Vector2);
    }

    /// <summary>
    /// Reads x and y for both types and z only when building a Vector3, so a Vector2 object needs
    /// no z key.
    /// </summary>
    public override object ReadJson(Type type, Dictionary<string, object> values)
    {
        float x = (float)SafeCastDouble(values, "x", null);
        float y = (float)SafeCastDouble(values, "y", null);
        if (type == typeof(Vector2))
        {
            return new Vector2(x, y);
        }
        // Every type other than Vector2 falls through to Vector3, and CanConvert admits only these
        // two types.
        return new Vector3(x, y, (float)SafeCastDouble(values, "z", null));
    }

    public override Dictionary<string, object> WriteJson(Type type, object value)
    {
        var map = new Dictionary<string, object>();
        if (value is Vector2)
        {
            var vector2 = (Vector2)value;
            map.Add("x", vector2.x);
            map.Add("y", vector2.y);
            return map;
        }
        // Any value that is not a Vector2 is unboxed as a Vector3, so the value must be one of the
        // two types CanConvert admits.
        var vector3 = (Vector3)value;
        map.Add("x", vector3.x);
        map.Add("y", vector3.y);
        map.Add("z", vector3.z);
        return map;
    }
}
