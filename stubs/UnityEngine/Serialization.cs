// Stand-in for the Unity engine: the part of Unity's serialisation that Instantiate and
// AddComponent use. A copy gets the fields Unity would serialise (public or [SerializeField], not
// [NonSerialized], of a serialisable type); other fields keep the values a new instance starts
// with. References to objects inside the copied hierarchy point into the copy. A new component's
// serialised strings, arrays, lists and serialisable class objects are empty, not null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// <summary>The fields a copy receives. Stand-in types keep all their state unless it is [NonSerialized].</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        bool marked = f.IsDefined(typeof(SerializeField), true);
                        if (!IsStandIn(t) && !f.IsPublic && !marked) continue;
                        if (!IsStandIn(t) && !IsSerializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                cached = list.ToArray();
                fieldCache[type] = cached;
                return cached;
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (IsStandIn(t)) return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !(t.IsGenericType && !t.IsValueType);
        }

        /// <summary>
        /// As Unity's serialiser leaves a new component or ScriptableObject: its serialised fields
        /// of string, array, List or serialisable class type are not null.
        /// </summary>
        public static void FillNulls(object obj, int depth = 0)
        {
            if (depth > 7 || IsStandIn(obj.GetType())) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) continue;
                object value;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsClass && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    value = Activator.CreateInstance(t, true);
                    FillNulls(value, depth + 1);
                }
                else continue;
                f.SetValue(obj, value);
            }
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                if (TryCopy(f.GetValue(from), map, depth, out var value)) f.SetValue(to, value);
            }
        }

        static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null) return true;
            var t = value.GetType();
            if (value is Object o) { if (map.TryGetValue(o, out var mapped)) result = mapped; return true; }
            if (t.IsPrimitive || t.IsEnum || value is string) return true;
            if (value is Delegate) return false;
            if (depth > 7) return false;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (TryCopy(arr.GetValue(i), map, depth + 1, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                    copy.Add(TryCopy(item, map, depth + 1, out var e) ? e : null);
                result = copy;
                return true;
            }
            if (t.IsValueType) return true;
            if (!IsSerializable(t)) return false;
            var instance = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, instance, map, depth + 1);
            result = instance;
            return true;
        }
    }
}
