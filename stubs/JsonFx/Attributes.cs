// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): the attributes that rename members in the JSON
// text (JsonName) and leave members out of it (JsonIgnore).
using System;

namespace Pathfinding.Serialization.JsonFx
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute
    {
    }
}
