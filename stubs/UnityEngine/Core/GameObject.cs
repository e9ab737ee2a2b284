// Stand-in for the Unity engine (UnityEngine): GameObject with active state, components, tag and layer; only the members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }

    public sealed partial class GameObject : Object
    {
        static readonly SortedDictionary<int, GameObject> s_Live = new SortedDictionary<int, GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Building;

        // Set by the rendering part of the stand-in to give primitives a mesh; CreatePrimitive adds the components by name.
        internal static Action<GameObject, PrimitiveType> PrimitiveCreated;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.Exists(components, NeedsRectTransform), false)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool rectTransform, bool building)
        {
            this.name = name;
            m_Building = building;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            Attach(m_Transform);
            lock (s_Live)
            {
                s_Live[GetInstanceID()] = this;
            }
        }

        internal static GameObject[] AllLive()
        {
            lock (s_Live)
            {
                var all = new GameObject[s_Live.Count];
                s_Live.Values.CopyTo(all, 0);
                return all;
            }
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    var go = t.m_GameObject;
                    if (!go.m_ActiveSelf || go.m_Destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is stored here, whereas Unity throws a UnityException when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            m_ActiveSelf = value;
            RefreshTree();
        }

        // Brings every component of this object and its children in line with the active and enabled state
        // (Awake, OnEnable, OnDisable as the engine calls them).
        internal void RefreshTree()
        {
            if (m_Destroyed || m_Building)
            {
                return;
            }
            foreach (var c in m_Components.ToArray())
            {
                c.Refresh();
            }
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                child.m_GameObject.RefreshTree();
            }
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent: {componentType} is not a component type that can be added.");
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return EnsureRectTransform();
            }
            if (componentType == typeof(Transform))
            {
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && FindComponent(componentType) != null)
            {
                Debug.LogWarning($"Can't add component {componentType.Name} to {name} because it doesn't allow multiple components of the same type.");
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (required == null)
                    {
                        continue;
                    }
                    if (required == typeof(RectTransform))
                    {
                        EnsureRectTransform();
                    }
                    else if (FindComponent(required) == null && !required.IsAbstract)
                    {
                        AddComponent(required);
                    }
                }
            }
            var component = (Component)NewInstance(componentType);
            FillSerializedDefaults(component, 0);
            Attach(component);
            component.Refresh();
            return component;
        }

        static bool NeedsRectTransform(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return true;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (rc.m_Type0 == typeof(RectTransform) || rc.m_Type1 == typeof(RectTransform) || rc.m_Type2 == typeof(RectTransform))
                {
                    return true;
                }
            }
            return false;
        }

        // Adding a RectTransform replaces the plain Transform, keeping its place in the hierarchy.
        internal RectTransform EnsureRectTransform()
        {
            if (m_Transform is RectTransform existing)
            {
                return existing;
            }
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                var siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (var child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            rt.localRotation = old.m_LocalRotation;
            rt.localScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
            {
                if (c is T t && IsAlive(c))
                {
                    return t;
                }
            }
            return default;
        }

        internal Component FindComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            var own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (var child in m_Transform.m_Children)
            {
                var found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var c in m_Components)
            {
                if (c is T t && IsAlive(c))
                {
                    result.Add(t);
                }
            }
            foreach (var child in m_Transform.m_Children)
            {
                child.m_GameObject.CollectInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                var found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            AddByName(go, "UnityEngine.MeshFilter");
            AddByName(go, "UnityEngine.MeshRenderer");
            AddByName(go, type switch
            {
                PrimitiveType.Sphere => "UnityEngine.SphereCollider",
                PrimitiveType.Capsule => "UnityEngine.CapsuleCollider",
                PrimitiveType.Cylinder => "UnityEngine.CapsuleCollider",
                PrimitiveType.Cube => "UnityEngine.BoxCollider",
                _ => "UnityEngine.MeshCollider",
            });
            PrimitiveCreated?.Invoke(go, type);
            return go;
        }

        static void AddByName(GameObject go, string typeName)
        {
            var type = typeof(GameObject).Assembly.GetType(typeName);
            if (type != null)
            {
                go.AddComponent(type);
            }
        }

        // ---- destruction ----

        internal void DestroyHierarchy()
        {
            var all = new List<GameObject>();
            CollectTree(all);
            foreach (var go in all)
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    c.Disable();
                }
            }
            foreach (var go in all)
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    c.FinishDestroy();
                }
            }
            m_Transform.Unlink();
            foreach (var go in all)
            {
                go.m_Destroyed = true;
                lock (s_Live)
                {
                    s_Live.Remove(go.GetInstanceID());
                }
            }
        }

        void CollectTree(List<GameObject> list)
        {
            if (m_Destroyed)
            {
                return;
            }
            list.Add(this);
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                child.m_GameObject.CollectTree(list);
            }
        }
    }
}
