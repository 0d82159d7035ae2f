// Stand-in for the Unity engine: the deserialiser of the prefabs and materials that the game ships
// under src/Resources, in the plain JSON form the README describes (.prefab, .mat). A prefab is
// built once per path, outside the scene and not woken, as the engine holds an asset: objects with
// their name, active flag, tag and layer; components by type with their serialised values;
// references inside the prefab by path ({"ref": "A/B"}) and to other assets by their Resources
// path ({"asset": "UI/Prefabs/..."}); and the persistent calls of UnityEvents (target, component,
// method, argument). A type, member, path or method that does not exist fails the load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Prefab
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Material LoadMaterial(string file)
        {
            var json = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            var material = new Material(Shader.Find((string)json["shader"] ?? "Standard")) { name = Path.GetFileNameWithoutExtension(file) };
            // Only the shader and the _Color value are read from a material file, and no other
            // entry is applied. A Unity material keeps every property its shader declares.
            if (json["color"] != null) material.SetColor("_Color", (Color)new Loader(file, null).Value(json["color"], typeof(Color), "color"));
            return material;
        }

        public static GameObject LoadPrefab(string file)
        {
            bool building = EngineLoop.BuildingAsset;
            EngineLoop.BuildingAsset = true;
            try
            {
                var loader = new Loader(file, JsonNode.Parse(File.ReadAllText(file)).AsObject());
                return loader.Build();
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw new InvalidDataException("Prefab " + file + ": " + e.Message, e);
            }
            finally { EngineLoop.BuildingAsset = building; }
        }

        /// <summary>The type of a component or call target by its name or full name, among the loaded assemblies.</summary>
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            lock (types)
            {
                if (!types.TryGetValue(name, out var type)) types[name] = type = Search(name);
                return type;
            }
        }

        static Type Search(string name)
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Object).IsAssignableFrom(t) && (t.FullName == name || t.Name == name)).Distinct().ToList();
            if (found.Count == 1) return found[0];
            var exact = found.Where(t => t.FullName == name).ToList();
            if (exact.Count == 1) return exact[0];
            throw new InvalidDataException(found.Count == 0 ? "no type " + name : "the type name " + name + " is ambiguous");
        }

        sealed class Loader
        {
            readonly string file;
            readonly JsonObject json;
            readonly List<(Object target, JsonObject values)> pending = new List<(Object, JsonObject)>();
            GameObject root;

            public Loader(string file, JsonObject json) { this.file = file; this.json = json; }

            Exception Fail(string what) { return new InvalidDataException("Prefab " + file + ": " + what); }

            public GameObject Build()
            {
                root = Create(json, null);
                foreach (var (target, values) in pending)
                    foreach (var pair in values) Set(target, pair.Key, pair.Value);
                return root;
            }

            GameObject Create(JsonObject node, Transform parent)
            {
                var go = new GameObject((string)node["name"] ?? throw Fail("an object without a name"));
                if (parent != null) go.transform.SetParentRaw(parent);
                foreach (var pair in node)
                {
                    switch (pair.Key)
                    {
                        case "name": break;
                        case "active": go.SetActive((bool)pair.Value); break;
                        case "tag": go.tag = (string)pair.Value; break;
                        case "layer": go.layer = (int)pair.Value; break;
                        case "components":
                            foreach (var c in pair.Value.AsObject())
                            {
                                var type = FindType(c.Key);
                                if (!typeof(Component).IsAssignableFrom(type)) throw Fail(c.Key + " is no component");
                                var component = go.GetComponent(type) is Component existing && existing.GetType() == type ? existing : go.AddComponent(type);
                                if (c.Value != null) pending.Add((component, c.Value.AsObject()));
                            }
                            break;
                        case "children":
                            foreach (var child in pair.Value.AsArray()) Create(child.AsObject(), go.transform);
                            break;
                        default: throw Fail("unknown key " + pair.Key + " on " + go.name);
                    }
                }
                return go;
            }

            /// <summary>Sets a serialised member: any field or settable property of an engine type, a public or [SerializeField] field of the game's.</summary>
            void Set(object target, string member, JsonNode value)
            {
                var type = target.GetType();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool standIn = t.Assembly == typeof(Object).Assembly;
                    var field = t.GetField(member, Members | BindingFlags.DeclaredOnly);
                    if (field != null && !field.IsInitOnly && (standIn || field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        field.SetValue(target, Value(value, field.FieldType, member, field.GetValue(target)));
                        return;
                    }
                    var property = standIn ? t.GetProperty(member, Members | BindingFlags.DeclaredOnly) : null;
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(target, Value(value, property.PropertyType, member, property.CanRead ? property.GetValue(target) : null));
                        return;
                    }
                }
                throw Fail("no serialised member " + member + " on " + type.Name);
            }

            public object Value(JsonNode node, Type type, string member, object current = null)
            {
                if (node == null) return null;
                if (type == typeof(string)) return (string)node;
                if (type == typeof(bool)) return (bool)node;
                if (type.IsEnum) return node is JsonValue v && v.TryGetValue(out string s) ? Enum.Parse(type, s) : Enum.ToObject(type, (int)node);
                if (type.IsPrimitive) return Convert.ChangeType((double)node, type);
                if (typeof(Object).IsAssignableFrom(type)) return Reference(node.AsObject(), type, member);
                if (typeof(UnityEvent).IsAssignableFrom(type) || IsGenericEvent(type))
                {
                    var ev = current ?? Activator.CreateInstance(type, true);
                    var calls = BaseField(ev);
                    foreach (var call in node.AsArray()) calls.Add(Call(call.AsObject(), EventArgument(type), member));
                    return ev;
                }
                if (node is JsonArray array)
                {
                    if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Quaternion) || type == typeof(Rect))
                    {
                        var f = array.Select(n => (float)(double)n).ToArray();
                        if (type == typeof(Vector2)) return new Vector2(f[0], f[1]);
                        if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
                        if (type == typeof(Vector4)) return new Vector4(f[0], f[1], f[2], f[3]);
                        if (type == typeof(Quaternion)) return new Quaternion(f[0], f[1], f[2], f[3]);
                        if (type == typeof(Rect)) return new Rect(f[0], f[1], f[2], f[3]);
                        return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
                    }
                    if (type == typeof(Color32)) return new Color32((byte)(int)array[0], (byte)(int)array[1], (byte)(int)array[2], array.Count > 3 ? (byte)(int)array[3] : (byte)255);
                    var element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                    if (element == null) throw Fail(member + " is no array");
                    var values = array.Select(n => Value(n, element, member)).ToList();
                    if (type.IsArray)
                    {
                        var result = Array.CreateInstance(element, values.Count);
                        for (int i = 0; i < values.Count; i++) result.SetValue(values[i], i);
                        return result;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in values) list.Add(item);
                    return list;
                }
                // A serialisable class or struct: its members set one by one.
                var instance = current ?? (type.GetConstructor(Members, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
                foreach (var pair in node.AsObject()) Set(instance, pair.Key, pair.Value);
                return instance;
            }

            static bool IsGenericEvent(Type type)
            {
                for (var t = type; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UnityEvent<>)) return true;
                return false;
            }

            static Type EventArgument(Type type)
            {
                for (var t = type; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UnityEvent<>)) return t.GetGenericArguments()[0];
                return null;
            }

            static List<PersistentCall> BaseField(object ev)
            {
                for (var t = ev.GetType(); t != null; t = t.BaseType)
                {
                    var f = t.GetField("persistentCalls", Members | BindingFlags.DeclaredOnly);
                    if (f != null) return (List<PersistentCall>)f.GetValue(ev);
                }
                return null;
            }

            /// <summary>A persistent call: the target object (and component) by path, the method by name, and its fixed argument if any.</summary>
            PersistentCall Call(JsonObject node, Type eventArgument, string member)
            {
                // This stub always takes the target as a GameObject, or one of its components,
                // found by path inside this prefab. A Unity persistent call may target any engine
                // object, an asset included.
                var go = Find((string)node["target"] ?? "", member);
                var componentName = (string)node["component"];
                Object target = go;
                if (componentName != null)
                {
                    target = go.GetComponent(FindType(componentName));
                    if (target == null) throw Fail(member + ": no " + componentName + " on " + go.name);
                }
                var method = (string)node["method"] ?? throw Fail(member + ": a call without a method");
                var call = new PersistentCall { target = target, methodName = method };
                var candidates = target.GetType().GetMethods(Members).Where(m => m.Name == method && !m.IsGenericMethodDefinition).ToList();
                if (node.ContainsKey("arg"))
                {
                    var m = candidates.FirstOrDefault(c => c.GetParameters().Length == 1) ?? throw Fail(member + ": no method " + method + "(arg) on " + target.GetType().Name);
                    call.argument = Value(node["arg"], m.GetParameters()[0].ParameterType, member);
                    call.mode = PersistentCall.Mode.Fixed;
                }
                else if (eventArgument != null && candidates.Any(c => c.GetParameters().Length == 1 && c.GetParameters()[0].ParameterType.IsAssignableFrom(eventArgument)))
                    call.mode = PersistentCall.Mode.Dynamic;
                else if (!candidates.Any(c => c.GetParameters().Length == 0))
                    throw Fail(member + ": no method " + method + "() on " + target.GetType().Name);
                return call;
            }

            GameObject Find(string path, string member)
            {
                var t = root.transform;
                if (path.Length > 0)
                    foreach (var part in path.Split('/'))
                    {
                        Transform next = null;
                        for (int i = 0; i < t.childCount && next == null; i++) if (t.GetChild(i).name == part) next = t.GetChild(i);
                        t = next ?? throw Fail(member + ": no object " + path + " in the prefab");
                    }
                return t.gameObject;
            }

            Object Reference(JsonObject node, Type type, string member)
            {
                if (root == null) throw Fail(member + ": a reference outside a prefab");
                if (node.ContainsKey("asset"))
                {
                    var path = (string)node["asset"];
                    bool component = typeof(Component).IsAssignableFrom(type);
                    // Unity's serialised asset references go by GUID and file ID. This stub needs
                    // an asset that Resources.Load can find, and it reaches a component through
                    // the GameObject asset that holds it.
                    var asset = Resources.Load(path, component ? typeof(GameObject) : type);
                    if (asset == null) throw Fail(member + ": no asset " + path + " of type " + type.Name);
                    if (!component) return asset;
                    return ((GameObject)asset).GetComponent(type) ?? throw Fail(member + ": the asset " + path + " has no " + type.Name);
                }
                var go = Find((string)node["ref"] ?? throw Fail(member + ": a reference needs ref or asset"), member);
                if (type.IsInstanceOfType(go)) return go;
                if (type.IsInstanceOfType(go.transform)) return go.transform;
                return go.GetComponent(type) ?? throw Fail(member + ": " + go.name + " has no " + type.Name);
            }
        }
    }

    /// <summary>A listener saved with a UnityEvent: the method by name on a target, with a fixed argument, the event's own, or none.</summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        /// <summary>
        /// Unity's persistent calls also keep a call state, and they store a fixed argument by kind
        /// (object, int, float, string or bool). This stub keeps no call state and one untyped
        /// argument.
        /// </summary>
        public enum Mode { Void, Fixed, Dynamic }

        public Object target;
        public string methodName;
        public object argument;
        public Mode mode;

        public void Invoke(object eventArgument)
        {
            if (target == null) return;
            int count = mode == Mode.Void ? 0 : 1;
            var arg = mode == Mode.Fixed ? argument : eventArgument;
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length == count && (count == 0 || arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)));
            try
            {
                method.Invoke(target, count == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }
    }
}
