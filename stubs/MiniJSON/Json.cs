// Stand-in for MiniJSON (MiniJSON.Json, and Facebook.MiniJSON.Json, the Facebook SDK's copy): Deserialize
// turns JSON text into Dictionary<string, object>, List<object>, string, long, double, bool or null, and
// gives null for text that does not parse. Newtonsoft.Json reads the text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!reader.Read())
                        return null;
                    return ReadValue(reader);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ReadValue(JsonTextReader reader)
        {
            while (reader.TokenType == JsonToken.Comment)
                reader.Read();
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType == JsonToken.Comment)
                            continue;
                        string key = (string)reader.Value;
                        reader.Read();
                        map[key] = ReadValue(reader);
                    }
                    return map;
                case JsonToken.StartArray:
                    List<object> list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        if (reader.TokenType == JsonToken.Comment)
                            continue;
                        list.Add(ReadValue(reader));
                    }
                    return list;
                // A whole number too large for a long comes back here as a double, and a number
                // with an exponent but no '.' comes back as a double below; MiniJSON's own parser
                // instead returns 0 for any number without a '.' that a long cannot hold.
                case JsonToken.Integer:
                    if (reader.Value is long)
                        return reader.Value;
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    throw new JsonReaderException("Unexpected token " + reader.TokenType);
            }
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
