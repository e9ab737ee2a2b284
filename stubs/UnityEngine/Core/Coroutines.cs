// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions and AsyncOperation; only what the project uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    // Run by PlayerLoopHost: a stack of nested enumerators and what the top one waits for.
    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal bool m_EndOfFrame;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;

        public override bool keepWaiting => !m_Predicate();
    }

    // Completed by the part of the stand-in that runs the operation (any thread); completed is raised on the loop's thread.
    public partial class AsyncOperation : YieldInstruction
    {
        readonly object m_Lock = new object();
        volatile bool m_IsDone;
        bool m_Raised;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;

        public float progress => m_IsDone ? 1f : m_Progress;

        public event Action<AsyncOperation> completed
        {
            add
            {
                bool now;
                lock (m_Lock)
                {
                    now = m_Raised;
                    if (!now)
                    {
                        m_Completed += value;
                    }
                }
                if (now)
                {
                    value?.Invoke(this);
                }
            }
            remove
            {
                lock (m_Lock)
                {
                    m_Completed -= value;
                }
            }
        }

        internal void SetProgress(float value) => m_Progress = value;

        internal void MarkDone()
        {
            lock (m_Lock)
            {
                if (m_IsDone)
                {
                    return;
                }
                m_IsDone = true;
            }
            PlayerLoopHost.Post(() =>
            {
                Action<AsyncOperation> handlers;
                lock (m_Lock)
                {
                    m_Raised = true;
                    handlers = m_Completed;
                    m_Completed = null;
                }
                handlers?.Invoke(this);
            });
        }
    }
}
