// Stand-in for the Unity engine (UnityEngine): Object (destroyed objects compare equal to null), Instantiate, Destroy and Find; only the members the project calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextInstanceID;

        /// <summary>
        /// IDs here count up from 1 in creation order, whereas Unity gives objects created at
        /// runtime negative IDs. The sorted live set in GameObject is keyed by these IDs, so
        /// FindObjectOfType here returns the first match in creation order.
        /// </summary>
        readonly int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextInstanceID);
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public string name
        {
            get => GetNameCore();
            set => SetNameCore(value);
        }

        internal virtual string GetNameCore() => m_Name;

        internal virtual void SetNameCore(string value) => m_Name = value ?? "";

        public int GetInstanceID() => m_InstanceID;

        // Called on a copy made by Instantiate after its serializable fields were copied; stand-ins with
        // state that is not in such fields copy it here.
        internal virtual void AfterClone(Object original)
        {
        }

        internal static bool IsAlive(Object o) => !(o is null) && !o.m_Destroyed;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x);
            bool yNull = !IsAlive(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj) || obj.m_DestroyQueued)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            obj.m_DestroyQueued = true;
            PlayerLoopHost.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    go.DestroyHierarchy();
                    break;
                case Transform:
                    break;
                case Component c:
                    c.DestroyComponent();
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        PlayerLoopHost.SendMessage(obj, "OnDisable");
                        PlayerLoopHost.SendMessage(obj, "OnDestroy");
                    }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // There is one scene and it is never unloaded, so every object already survives.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindFirst<T>();

        public static T FindAnyObjectByType<T>() where T : Object => FindFirst<T>();

        static T FindFirst<T>() where T : Object
        {
            foreach (var go in GameObject.AllLive())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T t)
                {
                    return t;
                }
                foreach (var c in go.m_Components)
                {
                    if (c is T ct && IsAlive(c))
                    {
                        return ct;
                    }
                }
            }
            return null;
        }

        // For other parts of the stand-in (colliders, cameras, canvases...): every live object of a type.
        internal static List<T> FindAll<T>(bool includeInactive) where T : class
        {
            var result = new List<T>();
            foreach (var go in GameObject.AllLive())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T t)
                {
                    result.Add(t);
                }
                foreach (var c in go.m_Components)
                {
                    if (c is T ct && IsAlive(c))
                    {
                        result.Add(ct);
                    }
                }
            }
            return result;
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);

        // The copy keeps its local values under the new parent; without a parent it keeps the original's world pose.
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

        static Object Clone(Object original, Transform parent)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, null, 0);
                copy.name = original.name + "(Clone)";
                copy.AfterClone(original);
                if (copy is ScriptableObject)
                {
                    PlayerLoopHost.SendMessage(copy, "Awake");
                    PlayerLoopHost.SendMessage(copy, "OnEnable");
                }
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(sourceGo, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, pair.Value, map, 0);
                    if (src is Behaviour b)
                    {
                        ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                    }
                }
            }
            foreach (var pair in map)
            {
                pair.Value.AfterClone(pair.Key);
            }
            root.name = sourceGo.name + "(Clone)";

            var rootTransform = root.transform;
            var sourceTransform = sourceGo.transform;
            if (parent != null)
            {
                rootTransform.Link(parent);
            }
            if (parent == null)
            {
                rootTransform.position = sourceTransform.position;
                rootTransform.rotation = sourceTransform.rotation;
            }

            foreach (var o in map.Values)
            {
                if (o is GameObject g)
                {
                    g.m_Building = false;
                }
            }
            root.RefreshTree();
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, building: true);
            map[source] = copy;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.CopyLocalFrom(source.transform);
            map[source.transform] = copy.transform;
            foreach (var c in source.m_Components)
            {
                if (c is Transform || !IsAlive(c))
                {
                    continue;
                }
                var cc = (Component)NewInstance(c.GetType());
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.m_Children)
            {
                if (!IsAlive(child))
                {
                    continue;
                }
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.Link(copy.transform);
            }
            return copy;
        }

        internal static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, nonPublic: true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // ---- serializable field copy (the rules of the engine's serializer) ----
        // Types of the project: public or [SerializeField] fields, not static, readonly or [NonSerialized], of a serializable type.
        // Types of the stand-in itself: every instance field of a serializable type that is not [NonSerialized].
        // References to objects inside the copied hierarchy are remapped to their copies.

        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        static readonly HashSet<Type> s_CoreTypes = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject),
            typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(object), typeof(ValueType),
        };

        internal static bool IsStandInType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            return s_Fields.GetOrAdd(type, t =>
            {
                var list = new List<FieldInfo>();
                for (var cur = t; cur != null && !s_CoreTypes.Contains(cur); cur = cur.BaseType)
                {
                    bool standIn = IsStandInType(cur);
                    foreach (var f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute)))
                        {
                            continue;
                        }
                        if (!standIn && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        {
                            continue;
                        }
                        if (IsSerializableType(f.FieldType, 0))
                        {
                            list.Add(f);
                        }
                    }
                }
                return list.ToArray();
            });
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (depth > 0 && (t.IsArray || IsList(t)))
            {
                return false;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            }
            if (IsList(t))
            {
                return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            }
            if (t.IsValueType)
            {
                // Any struct marked serializable passes this check, including .NET structs such as
                // DateTime, whereas Unity's serializer skips those. Fields of such types are
                // therefore copied by Instantiate here but not in Unity.
                return IsStandInType(t) || t.IsSerializable;
            }
            return t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && !t.IsGenericTypeDefinition && (IsStandInType(t) || t.Assembly != typeof(object).Assembly);
        }

        // As the engine's serializer leaves them after loading: no serialized string, array, list or
        // serializable class field of a new component is null.
        internal static void FillSerializedDefaults(object target, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                var type = f.FieldType;
                if (IsStandInType(f.DeclaringType) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(type) || type.IsValueType)
                {
                    continue;
                }
                if (type == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (type.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (depth < 7 && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var value = Activator.CreateInstance(type, true);
                    if (!IsList(type))
                    {
                        FillSerializedDefaults(value, depth + 1);
                    }
                    f.SetValue(target, value);
                }
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return copy;
                }
                case IList list when IsList(value.GetType()):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType(), list.Count);
                    foreach (var item in list)
                    {
                        copy.Add(CopyValue(item, map, depth));
                    }
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && IsStandInType(type)))
            {
                return value;
            }
            if (depth >= 10)
            {
                return type.IsValueType ? value : null;
            }
            var instance = type.IsValueType ? value : NewInstance(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }
}
