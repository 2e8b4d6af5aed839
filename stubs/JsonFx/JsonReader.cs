// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): JsonReader. Newtonsoft.Json reads the text into
// plain values (JSON objects as Dictionary<string, object>, arrays as object[] (Int32[] when every item is a
// whole number that fits an int), whole numbers as int, or
// long when they do not fit, other numbers as double); these are then shaped into the requested type:
// a registered converter that claims the type reads each JSON object meant for it (at any depth), and
// other classes get their public fields and properties filled from the keys that carry their names (the
// JsonName when a member has one); keys without a member are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReader
    {
        readonly string text;
        readonly JsonReaderSettings settings;

        public JsonReader(string input, JsonReaderSettings settings)
        {
            text = input;
            this.settings = settings ?? new JsonReaderSettings();
        }

        public object Deserialize(Type type)
        {
            object value = Parse(text);
            return Coerce(value, type);
        }

        // ---- text to plain values ----

        internal static object Parse(string input)
        {
            if (input == null || input.Trim().Length == 0)
                return null;
            using (JsonTextReader reader = new JsonTextReader(new StringReader(input)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read())
                    return null;
                return ReadValue(reader);
            }
        }

        static object ReadValue(JsonTextReader reader)
        {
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
                    // an array of whole numbers only comes as Int32[], as JsonFx types an array whose
                    // items share one type (PurchaseResultConverter checks for it)
                    if (list.Count > 0 && list.TrueForAll(item => item is int))
                        return list.ConvertAll(item => (int)item).ToArray();
                    // Only whole-number arrays get a typed array here. An array whose items are
                    // all strings, doubles or booleans still comes as object[], where JsonFx
                    // builds an array of that shared item type.
                    return list.ToArray();
                case JsonToken.Integer:
                    if (reader.Value is long)
                    {
                        long l = (long)reader.Value;
                        if (l >= int.MinValue && l <= int.MaxValue)
                            return (int)l;
                        return l;
                    }
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                case JsonToken.Comment:
                    reader.Read();
                    return ReadValue(reader);
                default:
                    throw new JsonReaderException("Unexpected token " + reader.TokenType + " at " + reader.Path);
            }
        }

        // ---- plain values to the requested type ----

        object Coerce(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;

            if (value is Dictionary<string, object>)
            {
                JsonConverter converter = settings.GetConverter(type);
                if (converter != null)
                    return converter.ReadJson(type, (Dictionary<string, object>)value);
            }

            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;

            if (type.IsInstanceOfType(value) && !(value is Dictionary<string, object>) && !(value is object[]))
                return value;

            if (type.IsEnum)
            {
                if (value is string)
                    return JsonMembers.ParseEnum(type, (string)value);
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }

            if (type == typeof(string))
            {
                if (value is Dictionary<string, object> || value is object[])
                    throw new InvalidCastException("A JSON " + (value is object[] ? "array" : "object") + " cannot be read as a string");
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            object[] array = value is int[] ? Array.ConvertAll((int[])value, item => (object)item) : value as object[];
            if (array != null)
                return CoerceArray(array, type);

            Dictionary<string, object> map = value as Dictionary<string, object>;
            if (map != null)
                return CoerceObject(map, type);

            if (type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        object CoerceArray(object[] array, Type type)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                    result.SetValue(Coerce(array[i], elementType), i);
                return result;
            }
            if (type.IsAssignableFrom(typeof(object[])))
                return array;

            Type itemType = ElementTypeOf(type);
            object collection = Activator.CreateInstance(ConcreteType(type, typeof(List<>)), true);
            IList list = collection as IList;
            if (list != null)
            {
                foreach (object item in array)
                    list.Add(Coerce(item, itemType));
                return collection;
            }
            System.Reflection.MethodInfo add = collection.GetType().GetMethod("Add", new Type[] { itemType });
            if (add == null)
                throw new InvalidCastException("A JSON array cannot be read as " + type);
            foreach (object item in array)
                add.Invoke(collection, new object[] { Coerce(item, itemType) });
            return collection;
        }

        object CoerceObject(Dictionary<string, object> map, Type type)
        {
            if (type.IsAssignableFrom(typeof(Dictionary<string, object>)))
                return map;

            if (typeof(IDictionary).IsAssignableFrom(type) || IsGenericDictionary(type))
            {
                Type keyType = typeof(object);
                Type valueType = typeof(object);
                Type dictionaryInterface = GenericDictionaryInterface(type);
                if (dictionaryInterface != null)
                {
                    Type[] arguments = dictionaryInterface.GetGenericArguments();
                    keyType = arguments[0];
                    valueType = arguments[1];
                }
                object result = Activator.CreateInstance(ConcreteType(type, typeof(Dictionary<,>)), true);
                IDictionary dictionary = result as IDictionary;
                System.Reflection.MethodInfo add = dictionary == null ? result.GetType().GetMethod("Add", new Type[] { keyType, valueType }) : null;
                foreach (KeyValuePair<string, object> pair in map)
                {
                    object key = CoerceKey(pair.Key, keyType);
                    object item = Coerce(pair.Value, valueType);
                    if (dictionary != null)
                        dictionary[key] = item;
                    else
                        add.Invoke(result, new object[] { key, item });
                }
                return result;
            }

            object target = Activator.CreateInstance(type, true);
            List<JsonMember> members = JsonMembers.Of(type);
            foreach (KeyValuePair<string, object> pair in map)
            {
                JsonMember member = members.Find(m => m.Name == pair.Key);
                if (member == null)
                    continue;
                member.SetValue(target, Coerce(pair.Value, member.Type));
            }
            return target;
        }

        static object CoerceKey(string key, Type keyType)
        {
            if (keyType == typeof(string) || keyType == typeof(object))
                return key;
            if (keyType.IsEnum)
            {
                long number;
                if (long.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return Enum.ToObject(keyType, number);
                return JsonMembers.ParseEnum(keyType, key);
            }
            return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
        }

        static bool IsGenericDictionary(Type type)
        {
            return GenericDictionaryInterface(type) != null;
        }

        static Type GenericDictionaryInterface(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                return type;
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                    return i;
            }
            return null;
        }

        static Type ElementTypeOf(Type type)
        {
            if (type.IsGenericType && type.GetGenericArguments().Length == 1)
                return type.GetGenericArguments()[0];
            foreach (Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return i.GetGenericArguments()[0];
            }
            return typeof(object);
        }

        // An interface or abstract collection type is filled as the matching List or Dictionary.
        static Type ConcreteType(Type type, Type generic)
        {
            if (!type.IsInterface && !type.IsAbstract)
                return type;
            if (type.IsGenericType)
                return generic.MakeGenericType(type.GetGenericArguments());
            return generic == typeof(List<>) ? typeof(List<object>) : typeof(Dictionary<object, object>);
        }
    }
}
