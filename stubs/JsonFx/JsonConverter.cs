// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): the base of the type converters that the
// reader and writer settings hold. A converter claims types through CanConvert; the reader hands it a
// JSON object as Dictionary<string, object>, and the writer asks it for the dictionary to write.
using System;
using System.Collections.Generic;

namespace Pathfinding.Serialization.JsonFx
{
    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type type);

        public abstract object ReadJson(Type type, Dictionary<string, object> value);

        public virtual Dictionary<string, object> WriteJson(Type type, object value)
        {
            throw new NotSupportedException(GetType().Name + " does not write " + type);
        }
    }
}
