// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): JsonWriter. Values are written as JSON text by
// Newtonsoft.Json: a registered converter that claims a value's type writes it (at any depth) as the
// dictionary it returns; dictionaries become JSON objects, other collections arrays, enums their names,
// and other objects their public fields and properties (JsonName, JsonIgnore honoured).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonWriter
    {
        readonly TextWriter output;
        readonly JsonWriterSettings settings;

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            this.output = new StringWriter(output, CultureInfo.InvariantCulture);
            this.settings = settings ?? new JsonWriterSettings();
        }

        public void Write(object value)
        {
            JsonTextWriter writer = new JsonTextWriter(output);
            writer.Formatting = Formatting.None;
            writer.CloseOutput = false;
            WriteValue(writer, value);
            writer.Flush();
        }

        /// <summary>
        /// No depth limit is kept here, so an object graph that refers back to itself recurses
        /// without end. JsonFx instead throws once its settings' maximum depth is passed.
        /// </summary>
        void WriteValue(JsonTextWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            Type type = value.GetType();
            JsonConverter converter = settings.GetConverter(type);
            if (converter != null)
            {
                WriteDictionary(writer, converter.WriteJson(type, value));
                return;
            }

            if ((value is double || value is float) && !double.IsNaN(Convert.ToDouble(value)) && !double.IsInfinity(Convert.ToDouble(value)))
            {
                // Shortest round-trip form, without a forced ".0" on whole numbers.
                writer.WriteRawValue(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
                return;
            }
            if (value is string || value is char || value is bool || value is decimal || type.IsPrimitive)
            {
                writer.WriteValue(value);
                return;
            }
            if (value is Enum)
            {
                writer.WriteValue(JsonMembers.EnumName((Enum)value));
                return;
            }
            if (value is Guid || value is DateTime || value is TimeSpan || value is Uri)
            {
                writer.WriteValue(value);
                return;
            }

            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(KeyName(entry.Key));
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
                return;
            }

            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                writer.WriteStartArray();
                foreach (object item in sequence)
                    WriteValue(writer, item);
                writer.WriteEndArray();
                return;
            }

            writer.WriteStartObject();
            foreach (JsonMember member in JsonMembers.Of(type))
            {
                writer.WritePropertyName(member.Name);
                WriteValue(writer, member.GetValue(value));
            }
            writer.WriteEndObject();
        }

        void WriteDictionary(JsonTextWriter writer, Dictionary<string, object> map)
        {
            if (map == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, object> pair in map)
            {
                writer.WritePropertyName(pair.Key);
                WriteValue(writer, pair.Value);
            }
            writer.WriteEndObject();
        }

        static string KeyName(object key)
        {
            if (key is Enum)
                return JsonMembers.EnumName((Enum)key);
            return Convert.ToString(key, CultureInfo.InvariantCulture);
        }
    }
}
