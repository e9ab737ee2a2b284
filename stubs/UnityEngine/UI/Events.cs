// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent listener lists, only the members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public partial class UnityEvent
    {
        // Runtime listeners are not copied with the object, as in the engine.
        [NonSerialized] private List<UnityAction> _listeners;
        private List<UnityAction> Listeners => _listeners ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();

        // Listeners added or removed while invoking take effect on the next Invoke.
        public void Invoke()
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener?.Invoke();
            }
        }
    }

    [Serializable]
    public partial class UnityEvent<T0>
    {
        // Runtime listeners are not copied with the object, as in the engine.
        [NonSerialized] private List<UnityAction<T0>> _listeners;
        private List<UnityAction<T0>> Listeners => _listeners ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners.ToArray())
            {
                listener?.Invoke(arg0);
            }
        }
    }
}
