// Stand-in for JSONObject: one node of a JSON value tree. Its type says what it holds: str for a string,
// n for a number, b for a boolean, list for an array's items or an object's values, with keys holding an
// object's names in the same order. Text that does not parse gives a NULL node. Newtonsoft.Json reads and
// writes the text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    internal List<string> keys;
    public string str;
    public double n;
    public bool b;

    public JSONObject()
    {
    }

    // strict: when true, text that does not parse throws instead of giving a NULL node.
    public JSONObject(string str, bool strict = false)
    {
        if (string.IsNullOrEmpty(str))
            return;
        try
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(str)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (reader.Read())
                    Fill(this, reader);
            }
        }
        catch (JsonException)
        {
            if (strict)
                throw;
            type = Type.NULL;
            list = null;
            keys = null;
            this.str = null;
        }
    }

    static void Fill(JSONObject node, JsonTextReader reader)
    {
        while (reader.TokenType == JsonToken.Comment && reader.Read())
        {
        }
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                node.type = Type.OBJECT;
                node.list = new List<JSONObject>();
                node.keys = new List<string>();
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    if (reader.TokenType == JsonToken.Comment)
                        continue;
                    string key = (string)reader.Value;
                    reader.Read();
                    JSONObject child = new JSONObject();
                    Fill(child, reader);
                    node.keys.Add(key);
                    node.list.Add(child);
                }
                break;
            case JsonToken.StartArray:
                node.type = Type.ARRAY;
                node.list = new List<JSONObject>();
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    if (reader.TokenType == JsonToken.Comment)
                        continue;
                    JSONObject child = new JSONObject();
                    Fill(child, reader);
                    node.list.Add(child);
                }
                break;
            case JsonToken.Integer:
            case JsonToken.Float:
                node.type = Type.NUMBER;
                node.n = Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                break;
            case JsonToken.String:
                node.type = Type.STRING;
                node.str = (string)reader.Value;
                break;
            case JsonToken.Boolean:
                node.type = Type.BOOL;
                node.b = (bool)reader.Value;
                break;
            case JsonToken.Null:
            case JsonToken.Undefined:
                node.type = Type.NULL;
                break;
            default:
                throw new JsonReaderException("Unexpected token " + reader.TokenType);
        }
    }

    public float f
    {
        get { return (float)n; }
    }

    public JSONObject this[int index]
    {
        // An index past the end of the list throws here, while JSONObject gives null for it.
        get { return list[index]; }
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys != null && keys.Contains(name);
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || keys == null)
            return null;
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    // An object's string and number fields by name, numbers written out as text; other fields are left out.
    public Dictionary<string, string> ToDictionary()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // A node that is not an object gives an empty dictionary here, and bool fields are left
        // out. JSONObject returns null for a node that is not an object, and it writes bool fields
        // as text.
        if (type != Type.OBJECT)
            return result;
        for (int index = 0; index < list.Count; index++)
        {
            JSONObject value = list[index];
            if (value.type == Type.STRING)
                result[keys[index]] = value.str;
            else if (value.type == Type.NUMBER)
                result[keys[index]] = value.n.ToString(CultureInfo.InvariantCulture);
        }
        return result;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        using (JsonTextWriter writer = new JsonTextWriter(new StringWriter(sb, CultureInfo.InvariantCulture)))
        {
            writer.Formatting = Formatting.None;
            Write(writer, this);
        }
        return sb.ToString();
    }

    static void Write(JsonTextWriter writer, JSONObject node)
    {
        if (node == null)
        {
            writer.WriteNull();
            return;
        }
        switch (node.type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < node.list.Count; i++)
                {
                    writer.WritePropertyName(node.keys[i]);
                    Write(writer, node.list[i]);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject child in node.list)
                    Write(writer, child);
                writer.WriteEndArray();
                break;
            case Type.STRING:
                writer.WriteValue(node.str);
                break;
            case Type.NUMBER:
                if (node.n == Math.Floor(node.n) && Math.Abs(node.n) < 1e15)
                    writer.WriteRawValue(((long)node.n).ToString(CultureInfo.InvariantCulture));
                else
                    writer.WriteValue(node.n);
                break;
            case Type.BOOL:
                writer.WriteValue(node.b);
                break;
            default:
                writer.WriteNull();
                break;
        }
    }
}
