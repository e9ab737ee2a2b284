// Host side of the Unity engine stand-in, not the engine's API: the start program and tests drive the player loop through it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class PlayerLoopHost
    {
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly LinkedList<Component> s_Updating = new LinkedList<Component>();
        static readonly List<Component> s_PendingStart = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        static volatile bool s_QuitRequested;
        static bool s_InEndOfFrame;
        static int s_MainThreadId;

        sealed class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Time;
        }

        // ---- settings of the host ----

        // Game time per frame at timeScale 1 (default 1/60 s).
        public static float FrameStep { get; set; } = 1f / 60f;

        public static string Version { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";

        public static string CompanyName { get; set; } = "DefaultCompany";

        public static string ProductName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Player";

        public static bool QuitRequested => s_QuitRequested;

        // The code given to Application.Quit (0 by default), for the host's process exit code.
        public static int ExitCode { get; private set; }

        // Queues work for the loop's thread; it runs at the start of the next frame. Thread-safe.
        public static void Post(Action work) => s_Posted.Enqueue(work);

        // Makes async continuations of the calling thread come back through the loop (run inside Step), as the
        // engine's own context does. Step does it by itself on a thread that has no context yet; call it before
        // building the scene so that Awake's awaits come back to the loop too.
        public static void InstallSynchronizationContext()
        {
            s_MainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
        }

        // ---- frames ----

        // Runs one frame: queued work, Start, Update, Invoke, coroutines, LateUpdate, layout, cameras' image effects,
        // end-of-frame coroutines, deferred Destroy.
        public static void Step()
        {
            EnsureContext();
            // The game clock moves by the fixed FrameStep each frame rather than by measured
            // wall-clock time, as Unity's deltaTime does; Run's real-time pacing only sleeps and
            // never changes this step.
            Time.Advance(FrameStep);
            RunPosted();
            RunPendingStarts();
            // No FixedUpdate phase runs here, unlike Unity, which calls FixedUpdate on its fixed
            // physics step.
            ForEachUpdating("Update");
            RunInvokes();
            TickCoroutines(false);
            ForEachUpdating("LateUpdate");
            RebuildLayouts();
            RenderCameras();
            s_InEndOfFrame = true;
            try
            {
                TickCoroutines(true);
            }
            finally
            {
                s_InEndOfFrame = false;
            }
            MediaHost.EndFrame(Time.deltaTime);
            // Deferred Destroy completes only at the very end of the frame, after cameras and
            // end-of-frame coroutines, whereas Unity completes it after the current Update loop
            // and before rendering.
            RunPendingDestroys();
        }

        // Runs frames until Application.Quit (then shuts down) or until maxFrames frames (if >= 0) have run.
        // With realTime, frames are paced to FrameStep of wall-clock time. Returns the number of frames run.
        public static int Run(int maxFrames = -1, bool realTime = true)
        {
            var clock = Stopwatch.StartNew();
            int frames = 0;
            while (!s_QuitRequested && (maxFrames < 0 || frames < maxFrames))
            {
                Step();
                frames++;
                if (realTime)
                {
                    var due = TimeSpan.FromSeconds(frames * (double)FrameStep) - clock.Elapsed;
                    if (due > TimeSpan.Zero)
                    {
                        Thread.Sleep(due);
                    }
                }
            }
            if (s_QuitRequested)
            {
                Shutdown();
            }
            return frames;
        }

        // OnApplicationQuit on every component, Application.quitting, PlayerPrefs saved, then every object destroyed.
        public static void Shutdown()
        {
            foreach (var go in GameObject.AllLive())
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (Object.IsAlive(c))
                    {
                        SendMessage(c, "OnApplicationQuit");
                    }
                }
            }
            try
            {
                Application.RaiseQuitting();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            try
            {
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            DestroyAll();
        }

        // For tests: destroys every object (with OnDisable/OnDestroy), drops coroutines, invokes and queued work,
        // and resets Time and the quit flag.
        public static void ResetWorld()
        {
            DestroyAll();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_Updating.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            Time.Reset();
            s_QuitRequested = false;
            ExitCode = 0;
            PlayerPrefs.Unload();
        }

        static void DestroyAll()
        {
            foreach (var go in GameObject.AllLive())
            {
                if (go.transform.m_Parent == null)
                {
                    Object.DestroyNow(go);
                }
            }
            foreach (var go in GameObject.AllLive())
            {
                Object.DestroyNow(go);
            }
        }

        internal static void RequestQuit(int exitCode)
        {
            ExitCode = exitCode;
            s_QuitRequested = true;
        }

        static void EnsureContext()
        {
            if (SynchronizationContext.Current == null)
            {
                InstallSynchronizationContext();
            }
        }

        static void RunPosted()
        {
            int count = s_Posted.Count;
            for (int i = 0; i < count && s_Posted.TryDequeue(out var work); i++)
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => PlayerLoopHost.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == s_MainThreadId)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                PlayerLoopHost.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null)
                {
                    throw new TargetInvocationException(error);
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- messages ----

        static readonly HashSet<Type> s_MessageRoots = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object),
        };

        // A message method (no parameters unless given, any visibility, the most derived declaration).
        internal static MethodInfo FindMessage(Type type, string name, params Type[] parameters)
        {
            return s_Methods.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null && !s_MessageRoots.Contains(t); t = t.BaseType)
                {
                    var m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (m != null)
                    {
                        return m;
                    }
                }
                return null;
            });
        }

        // A method by name for Invoke and StartCoroutine(string), found on the whole class chain.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static void SendMessage(Object target, string message)
        {
            var m = FindMessage(target.GetType(), message);
            if (m != null)
            {
                Call(target, m);
            }
        }

        static void Call(Object target, MethodInfo m, params object[] args)
        {
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Enlist(Component c)
        {
            if (!c.m_Started)
            {
                s_PendingStart.Add(c);
            }
            var type = c.GetType();
            if (c.m_UpdateNode == null && (FindMessage(type, "Update") != null || FindMessage(type, "LateUpdate") != null))
            {
                c.m_UpdateNode = s_Updating.AddLast(c);
            }
        }

        internal static void Delist(Component c)
        {
            if (c.m_UpdateNode != null)
            {
                if (c.m_UpdateNode.List != null)
                {
                    s_Updating.Remove(c.m_UpdateNode);
                }
                c.m_UpdateNode = null;
            }
        }

        static void RunPendingStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                var batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.m_Started || c.m_Destroyed || !c.m_On)
                    {
                        continue;
                    }
                    c.m_Started = true;
                    SendMessage(c, "Start");
                }
            }
        }

        static void ForEachUpdating(string message)
        {
            var all = new Component[s_Updating.Count];
            s_Updating.CopyTo(all, 0);
            foreach (var c in all)
            {
                if (c.m_On && c.m_Started && !c.m_Destroyed)
                {
                    var m = FindMessage(c.GetType(), message);
                    if (m != null)
                    {
                        Call(c, m);
                    }
                }
            }
        }

        // The engine's layout rebuild after LateUpdate: each active and enabled horizontal or vertical group lays out its children.
        static void RebuildLayouts()
        {
            foreach (var group in Object.FindAll<UI.HorizontalOrVerticalLayoutGroup>(false))
            {
                if (group.m_On)
                {
                    group.SetLayout();
                }
            }
        }

        // Cameras render after the layout. The renderer draws nothing, so a camera's image is what its target texture
        // already holds (none for the screen); each enabled behaviour on an enabled camera that declares OnRenderImage
        // gets that image in a temporary texture and the target (null for the screen), as the engine's image effects do.
        static void RenderCameras()
        {
            foreach (var camera in Object.FindAll<Camera>(false))
            {
                if (!camera.m_On)
                {
                    continue;
                }
                var image = RenderTexture.GetTemporary(camera.pixelWidth, camera.pixelHeight, 24);
                Graphics.Blit(camera.targetTexture, image);
                foreach (var c in camera.gameObject.m_Components.ToArray())
                {
                    var m = FindMessage(c.GetType(), "OnRenderImage", typeof(RenderTexture), typeof(RenderTexture));
                    if (m != null && c.m_On)
                    {
                        Call(c, m, image, camera.targetTexture);
                    }
                }
                RenderTexture.ReleaseTemporary(image);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            s_Invokes.Add(new InvokeEntry { Target = target, Method = method, Time = Time.s_Time + Math.Max(0f, delay) });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            s_Invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var entry in s_Invokes.ToArray())
            {
                if (entry.Time > Time.s_Time || !s_Invokes.Contains(entry))
                {
                    continue;
                }
                s_Invokes.Remove(entry);
                if (!Object.IsAlive(entry.Target))
                {
                    continue;
                }
                var m = FindMethod(entry.Target.GetType(), entry.Method);
                if (m == null)
                {
                    Debug.LogError($"Trying to Invoke method: {entry.Target.GetType().Name}.{entry.Method} couldn't be called.");
                    continue;
                }
                Call(entry.Target, m);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines)
            {
                if (!c.m_Done && c.m_Owner == (object)owner && (match == null || match(c)))
                {
                    Finish(c);
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            c.m_Wait = null;
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                if (yielded is Coroutine other && other.m_Done)
                {
                    continue;
                }
                c.m_Wait = yielded;
                c.m_ResumeFrame = Time.frameCount + 1;
                if (yielded is WaitForEndOfFrame)
                {
                    c.m_EndOfFrame = true;
                    c.m_ResumeFrame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (yielded is WaitForSeconds w)
                {
                    c.m_ResumeTime = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        static void TickCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_EndOfFrame != endOfFrame || Time.frameCount < c.m_ResumeFrame)
                {
                    continue;
                }
                if (!Object.IsAlive(c.m_Owner) || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                bool ready = c.m_Wait switch
                {
                    Coroutine other => other.m_Done,
                    WaitForSeconds => Time.time >= c.m_ResumeTime,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready)
                {
                    c.m_Wait = null;
                    c.m_EndOfFrame = false;
                    Advance(c);
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj) => s_PendingDestroy.Add(obj);

        static void RunPendingDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (var obj in batch)
                {
                    Object.DestroyNow(obj);
                }
            }
        }
    }
}
