// Stand-in for Unity's serializer, as far as the scripts rely on it: which fields are serialized,
// the defaults it leaves on AddComponent ([Serializable] class fields get an instance, arrays and
// lists are empty, strings ""), and the copy Instantiate makes (references into the cloned tree
// pointed at the clones). Own code, written from what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> Fields(Type type)
        {
            List<FieldInfo> list;
            if (fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
                        list.Add(f);
            fields[type] = list;
            return list;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsPlainClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t);
        }

        internal static void FillDefaults(object obj, int depth = 0)
        {
            // Nesting is filled to depth 7 here, where Unity's serializer allows up to 10 levels.
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) { if (IsPlainClass(f.FieldType)) FillDefaults(f.GetValue(obj), depth + 1); continue; }
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) f.SetValue(obj, Activator.CreateInstance(t));
                else if (IsPlainClass(t))
                {
                    var v = Activator.CreateInstance(t, true);
                    FillDefaults(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }

        internal static void Copy(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o)
            {
                Object clone;
                return map.TryGetValue(o, out clone) ? clone : o;
            }
            var t = value.GetType();
            if (value is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            if (IsPlainClass(t))
            {
                var copy = Activator.CreateInstance(t, true);
                Copy(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
