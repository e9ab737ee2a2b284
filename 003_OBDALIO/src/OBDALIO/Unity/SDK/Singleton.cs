using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Base of the components that exist once in a scene. Instance is the object that woke up
    /// first, or, before any Awake, the one found in the scene; null when there is none.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            // Awake runs on the main thread, which is where the dispatcher must be made.
            UnityThread.EnsureDispatcher();

            if (!_instance)
            {
                _instance = this as T;
            }
        }

        protected void Log(string message)
        {
            Logger.Info(this, message);
        }
    }
}
