// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour and ScriptableObject with the engine's messages; only the members the project calls.
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_On;
        internal bool m_Started;
        internal System.Collections.Generic.LinkedListNode<Component> m_UpdateNode;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetNameCore() => m_GameObject != null ? m_GameObject.name : base.GetNameCore();

        internal override void SetNameCore(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
        }

        internal virtual bool EnabledSelf => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        // Awake when the object first becomes active, then OnEnable/OnDisable as the active and enabled state changes.
        internal void Refresh()
        {
            if (m_Destroyed || m_GameObject == null || m_GameObject.m_Building)
            {
                return;
            }
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                PlayerLoopHost.SendMessage(this, "Awake");
                if (m_Destroyed)
                {
                    return;
                }
                active = m_GameObject.activeInHierarchy;
            }
            bool on = active && EnabledSelf;
            if (on && !m_On)
            {
                m_On = true;
                PlayerLoopHost.Enlist(this);
                PlayerLoopHost.SendMessage(this, "OnEnable");
            }
            else if (!on && m_On)
            {
                Disable();
                if (!m_GameObject.activeInHierarchy && this is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
            }
        }

        internal void Disable()
        {
            if (!m_On)
            {
                return;
            }
            m_On = false;
            PlayerLoopHost.Delist(this);
            PlayerLoopHost.SendMessage(this, "OnDisable");
        }

        internal void DestroyComponent()
        {
            Disable();
            FinishDestroy();
            m_GameObject.m_Components.Remove(this);
        }

        internal void FinishDestroy()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (m_Awoken)
            {
                PlayerLoopHost.SendMessage(this, "OnDestroy");
            }
            m_Destroyed = true;
            PlayerLoopHost.Delist(this);
            if (this is MonoBehaviour mb)
            {
                PlayerLoopHost.StopCoroutines(mb, null);
                PlayerLoopHost.CancelInvokes(mb, null);
            }
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true;

        internal override bool EnabledSelf => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && IsAlive(this) && m_GameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!IsAlive(this) || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return PlayerLoopHost.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = PlayerLoopHost.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(IEnumerator routine) => PlayerLoopHost.StopCoroutines(this, c => c.m_Root == routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                PlayerLoopHost.StopCoroutines(this, c => c == routine);
            }
        }

        public void StopAllCoroutines() => PlayerLoopHost.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => PlayerLoopHost.AddInvoke(this, methodName, time);

        public void CancelInvoke(string methodName) => PlayerLoopHost.CancelInvokes(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)NewInstance(typeof(T));
            PlayerLoopHost.SendMessage(instance, "Awake");
            PlayerLoopHost.SendMessage(instance, "OnEnable");
            return instance;
        }
    }
}
