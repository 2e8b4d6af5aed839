// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): reader and writer settings, which hold the
// registered type converters. The first converter that claims a type is used for it.
using System;
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReaderSettings
    {
        internal readonly List<JsonConverter> converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(converter);
        }

        internal JsonConverter GetConverter(Type type)
        {
            return JsonMembers.FindConverter(converters, type);
        }
    }

    public class JsonWriterSettings
    {
        internal readonly List<JsonConverter> converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter)
        {
            converters.Add(converter);
        }

        internal JsonConverter GetConverter(Type type)
        {
            return JsonMembers.FindConverter(converters, type);
        }
    }
}
