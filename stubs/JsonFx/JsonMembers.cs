// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): the members of a type that go into the JSON text:
// public instance fields and public properties with a getter and a setter, less those marked JsonIgnore,
// each under its JsonName when it has one.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Pathfinding.Serialization.JsonFx
{
    internal sealed class JsonMember
    {
        public string Name;
        public FieldInfo Field;
        public PropertyInfo Property;

        public Type Type
        {
            get { return Field != null ? Field.FieldType : Property.PropertyType; }
        }

        public object GetValue(object target)
        {
            return Field != null ? Field.GetValue(target) : Property.GetValue(target, null);
        }

        public void SetValue(object target, object value)
        {
            if (Field != null)
                Field.SetValue(target, value);
            else
                Property.SetValue(target, value, null);
        }
    }

    internal static class JsonMembers
    {
        static readonly Dictionary<Type, List<JsonMember>> cache = new Dictionary<Type, List<JsonMember>>();

        public static JsonConverter FindConverter(List<JsonConverter> converters, Type type)
        {
            if (type == null)
                return null;
            foreach (JsonConverter converter in converters)
            {
                if (converter.CanConvert(type))
                    return converter;
            }
            return null;
        }

        public static List<JsonMember> Of(Type type)
        {
            List<JsonMember> members;
            lock (cache)
            {
                if (cache.TryGetValue(type, out members))
                    return members;
            }
            members = new List<JsonMember>();
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || p.GetSetMethod() == null)
                    continue;
                if (p.IsDefined(typeof(JsonIgnoreAttribute), true))
                    continue;
                members.Add(new JsonMember { Name = NameOf(p), Property = p });
            }
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(JsonIgnoreAttribute), true))
                    continue;
                members.Add(new JsonMember { Name = NameOf(f), Field = f });
            }
            lock (cache)
            {
                cache[type] = members;
            }
            return members;
        }

        static string NameOf(MemberInfo member)
        {
            JsonNameAttribute attribute = (JsonNameAttribute)Attribute.GetCustomAttribute(member, typeof(JsonNameAttribute), true);
            return attribute != null && !string.IsNullOrEmpty(attribute.Name) ? attribute.Name : member.Name;
        }

        // The name an enum value is written under (its JsonName, else its own name).
        public static string EnumName(Enum value)
        {
            Type type = value.GetType();
            string name = value.ToString();
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                return name;
            return NameOf(field);
        }

        public static object ParseEnum(Type type, string text)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (NameOf(field) == text)
                    return field.GetValue(null);
            }
            return Enum.Parse(type, text, true);
        }
    }
}
