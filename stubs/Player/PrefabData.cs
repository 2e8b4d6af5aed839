// Stand-in for the Unity player: what a prefab (or a scene object) holds beyond blanks, in a plain form. The file
// <Resources>/Prefabs.data/<Class>.json gives, for a component of the class on an object the player made blank, its
// serialized fields by name, each value read by the field's type:
//   - a number, string or bool: the value (an enum by name or number; a TextAsset field's string is its text);
//   - a number N for an array or list: N entries, each a blank of the entry's type (a Unity object's blank is a
//     child object named after the field and the index);
//   - a string for a Component or GameObject field: the class the field's child holds (e.g. a subclass); "." for a
//     Component field: the component of the field's type on the object, else on its nearest parent (an input's label);
//   - a list of strings "Class.Method" for a list of EventDelegates (a button's onClick, an input's or a toggle's
//     onChange): each calls the public method of the component of that class on the object or the nearest parent;
//   - an object for a Component or GameObject field: the child's own data: "class" (the class it holds), "children"
//     (a number N of blank children named "0".."N-1", or {"path/name": "Class" or {child's data}}), and the fields of
//     its component by name as above;
//   - a string for an asset field (a ScriptableObject, e.g. a behaviour tree's ExternalBehavior): the asset's path
//     under Resources (<path>.asset in its plain form).
// An engine component's value that the stand-in keeps as a property (a BoxCollider's size) is set the same way.
// "components": {"Class": [{fields}, ...]} adds to the object more components of a class, one per entry with its
// fields (e.g. the behaviour trees of TutorialService's object).
// The rest of the fields get the blanks of Placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Player
{
    public static class PrefabData
    {
        public const string Folder = "Prefabs.data";
        static readonly Dictionary<Type, string> files = new Dictionary<Type, string>();

        /// <summary>Sets the fields the class's file names on the component (a blank object's); false without a file.</summary>
        public static bool Apply(Component c)
        {
            string text;
            if (!files.TryGetValue(c.GetType(), out text))
            {
                string file = Path.Combine(Resources.Root, Folder, c.GetType().Name + ".json");
                text = File.Exists(file) ? File.ReadAllText(file) : null;
                files[c.GetType()] = text;
            }
            if (text == null)
                return false;
            using (JsonDocument doc = JsonDocument.Parse(text))
                SetFields(c, doc.RootElement, c.transform);
            return true;
        }

        static void SetFields(Component c, JsonElement data, Transform owner)
        {
            foreach (JsonProperty p in data.EnumerateObject())
            {
                if (p.Name == "class" || p.Name == "children")
                    continue;
                if (p.Name == "components")
                {
                    foreach (JsonProperty cls in p.Value.EnumerateObject())
                        foreach (JsonElement entry in cls.Value.EnumerateArray())
                            SetFields(Placeholders.Add(c.gameObject, GameTypes.Find(cls.Name)), entry, owner);
                    continue;
                }
                FieldInfo f = Assets.Field(c.GetType(), p.Name, typeof(MonoBehaviour));
                PropertyInfo prop = f == null ? c.GetType().GetProperty(p.Name) : null; // an engine component's (a collider's size)
                if (f == null && (prop == null || !prop.CanWrite))
                {
                    Console.WriteLine("[player] " + Folder + "/" + c.GetType().Name + ": no serialized field " + p.Name);
                    continue;
                }
                if (f != null)
                    f.SetValue(c, Value(p.Value, f.FieldType, p.Name, owner));
                else
                    prop.SetValue(c, Value(p.Value, prop.PropertyType, p.Name, owner));
            }
        }

        static object Value(JsonElement v, Type type, string name, Transform owner)
        {
            Type entry = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (entry != null && v.ValueKind == JsonValueKind.Number)
            {
                int n = v.GetInt32();
                IList list = type.IsArray ? (IList)Array.CreateInstance(entry, n) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < n; i++)
                {
                    object blank = Blank(entry, name + i, null, owner);
                    if (type.IsArray)
                        list[i] = blank;
                    else
                        list.Add(blank);
                }
                return list;
            }
            if (entry == typeof(EventDelegate) && v.ValueKind == JsonValueKind.Array)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement d in v.EnumerateArray())
                {
                    string[] parts = d.GetString().Split('.');
                    list.Add(new EventDelegate((MonoBehaviour)Up(owner, GameTypes.Find(parts[0])), parts[1]));
                }
                return list;
            }
            if (typeof(Component).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String && v.GetString() == ".")
                return Up(owner, type);
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
                return Blank(type, name, v, owner);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && v.ValueKind == JsonValueKind.String)
                return Resources.Load(v.GetString(), type);
            if (type == typeof(TextAsset))
                return new TextAsset(v.GetString()) { name = name };
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt32()) : Enum.Parse(type, v.GetString());
            return JsonSerializer.Deserialize(v.GetRawText(), type, new JsonSerializerOptions { IncludeFields = true });
        }

        // The component of the type on the object, else on the nearest parent that holds one.
        static Component Up(Transform at, Type type)
        {
            for (; at != null; at = at.parent)
                foreach (Component c in at.GetComponents<Component>())
                    if (type.IsInstanceOfType(c))
                        return c;
            return null;
        }

        // A blank entry: a Unity object is a child of the owner (with the data's class and contents), another type its default.
        static object Blank(Type type, string name, JsonElement? data, Transform owner)
        {
            bool isObject = type == typeof(GameObject) || type == typeof(Transform);
            if (!isObject && !typeof(Component).IsAssignableFrom(type))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            Type cls = isObject ? null : Placeholders.Concrete(type, name);
            JsonElement d = data ?? default(JsonElement);
            if (data != null && d.ValueKind == JsonValueKind.String)
                cls = GameTypes.Find(d.GetString());
            else if (data != null && d.ValueKind == JsonValueKind.Object && d.TryGetProperty("class", out JsonElement c))
                cls = GameTypes.Find(c.GetString());
            GameObject go = Placeholders.NewObject(name, owner);
            Component made = cls == null ? null : Placeholders.Add(go, cls);
            if (data != null && d.ValueKind == JsonValueKind.Object)
            {
                if (d.TryGetProperty("children", out JsonElement children))
                    Children(go.transform, children);
                if (made != null)
                    SetFields(made, d, go.transform);
            }
            return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : (object)made;
        }

        // "children": N blank children "0".."N-1", or children by path, each with its class or data.
        static void Children(Transform parent, JsonElement children)
        {
            if (children.ValueKind == JsonValueKind.Number)
            {
                for (int i = 0, n = children.GetInt32(); i < n; i++)
                    Placeholders.NewObject(i.ToString(), parent);
                return;
            }
            foreach (JsonProperty p in children.EnumerateObject())
            {
                Transform at = parent;
                string[] names = p.Name.Split('/');
                for (int i = 0; i < names.Length - 1; i++)
                    at = at.Find(names[i]) ?? Placeholders.NewObject(names[i], at).transform;
                Blank(typeof(GameObject), names[names.Length - 1], p.Value, at);
            }
        }
    }
}
