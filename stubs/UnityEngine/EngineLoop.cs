// Stand-in for the Unity engine (UnityEngine): the player loop (frames, lifecycle calls, coroutines,
// Invoke, delayed Destroy) and Time. Not the real engine; the host and tests drive it through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_Realtime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        // Deterministic: advances only through EngineLoop.Frame.
        public static float realtimeSinceStartup { get { return s_Realtime; } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float fixedDeltaTime = 0.02f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void ResetAll()
        {
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_Realtime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Done once Time.frameCount reaches m_DoneFrame.
    public class AsyncOperation : YieldInstruction
    {
        internal int m_DoneFrame;

        public bool isDone
        {
            get { return Time.frameCount >= m_DoneFrame; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_WaitFrame;
        internal float m_WaitTime;
        internal bool m_WaitEndOfFrame;
        internal AsyncOperation m_WaitOp;
        internal Coroutine m_WaitCoroutine;

        internal Coroutine()
        {
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }
    }

    public static class EngineLoop
    {
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<Exception> s_Exceptions = new List<Exception>();
        private static float s_FixedTime;
        private static bool s_InFrame;

        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public int MinFrame;
        }

        // Set by Application.Quit(); the host ends its loop when it sees it.
        public static bool QuitRequested { get; set; }

        // The root GameObjects of the scene (a copy).
        public static IList<GameObject> SceneRoots
        {
            get { return RootsSnapshot(); }
        }

        // Exceptions thrown by game code during lifecycle calls, coroutines, Invoke and SendMessage; Unity
        // logs them and goes on, and so does this loop (they are also written to stderr).
        public static IList<Exception> Exceptions
        {
            get { return s_Exceptions.AsReadOnly(); }
        }

        internal static List<GameObject> RootsSnapshot()
        {
            var list = new List<GameObject>();
            foreach (GameObject g in s_Roots)
            {
                if (!g.m_Destroyed) list.Add(g);
            }
            return list;
        }

        internal static void AddRoot(GameObject go)
        {
            if (!s_Roots.Contains(go)) s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            s_Roots.Remove(go);
        }

        internal static void Register(MonoBehaviour b)
        {
            s_Behaviours.Add(b);
        }

        // Runs one frame: Start for new behaviours, FixedUpdate, Update, coroutines and Invoke,
        // LateUpdate, pending destroys, end-of-frame coroutines; then writes PlayerPrefs if changed.
        public static void Frame(float deltaTime)
        {
            if (deltaTime < 0f) deltaTime = 0f;
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_UnscaledDeltaTime = deltaTime;
                Time.s_DeltaTime = deltaTime * Time.timeScale;
                Time.s_Realtime += deltaTime;
                Time.s_Time += Time.s_DeltaTime;

                RunStarts();

                if (Time.fixedDeltaTime > 0f)
                {
                    while (s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6f)
                    {
                        s_FixedTime += Time.fixedDeltaTime;
                        ForEachStarted("FixedUpdate");
                    }
                }

                ForEachStarted("Update");
                RunInvokes();
                RunCoroutines(false);
                RunStarts();
                ForEachStarted("LateUpdate");
                RunDestroys();
                RunCoroutines(true);
                RunDestroys();
                Compact();
            }
            finally
            {
                s_InFrame = false;
            }
            PlayerPrefs.FlushIfDirty();
        }

        // Sends OnApplicationPause(paused) to the behaviours of active objects.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(b) && b.m_Awoken && b.gameObject.activeInHierarchy)
                {
                    CallLifecycle(b, "OnApplicationPause", paused);
                }
            }
            if (paused) PlayerPrefs.Save();
        }

        // Sends OnApplicationQuit and writes PlayerPrefs.
        public static void Quit()
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (Object.IsAlive(b) && b.m_Awoken)
                {
                    CallLifecycle(b, "OnApplicationQuit");
                }
            }
            PlayerPrefs.Save();
        }

        // For tests: drops every scene object (without callbacks), coroutines and pending calls, restarts
        // time, and makes PlayerPrefs and Resources read their files again.
        public static void Reset()
        {
            foreach (GameObject root in s_Roots.ToArray())
            {
                foreach (Transform t in root.transform.SelfAndDescendants())
                {
                    t.gameObject.m_Destroyed = true;
                    foreach (Component c in t.gameObject.m_Components) c.m_Destroyed = true;
                }
            }
            foreach (MonoBehaviour b in s_Behaviours) b.m_Destroyed = true;
            s_Roots.Clear();
            s_Behaviours.Clear();
            foreach (Coroutine c in s_Coroutines) c.Stop();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Exceptions.Clear();
            s_FixedTime = 0f;
            s_InFrame = false;
            QuitRequested = false;
            Time.ResetAll();
            PlayerPrefs.DropCache();
            Resources.ClearCache();
            Application.ResetState();
        }

        private static void RunStarts()
        {
            // Start may create behaviours that also need Start before their first Update.
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (!b.m_Started && Object.IsAlive(b) && b.isActiveAndEnabled)
                    {
                        b.m_Started = true;
                        any = true;
                        CallLifecycle(b, "Start");
                    }
                }
                if (!any) break;
            }
        }

        private static void ForEachStarted(string method)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started && Object.IsAlive(b) && b.isActiveAndEnabled)
                {
                    CallLifecycle(b, method);
                }
            }
        }

        private static void Compact()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Roots.RemoveAll(g => g.m_Destroyed);
        }

        // ---- lifecycle calls by reflection ----

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Lifecycle = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static readonly string[] s_LifecycleNames =
        {
            "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy",
            "OnApplicationPause", "OnApplicationQuit"
        };

        private static MethodInfo FindLifecycle(Type type, string name)
        {
            Dictionary<string, MethodInfo> map;
            if (!s_Lifecycle.TryGetValue(type, out map))
            {
                map = new Dictionary<string, MethodInfo>();
                foreach (string n in s_LifecycleNames)
                {
                    int argc = n == "OnApplicationPause" ? 1 : 0;
                    for (Type k = type; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    {
                        MethodInfo found = null;
                        foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (m.Name != n || m.IsGenericMethodDefinition) continue;
                            ParameterInfo[] ps = m.GetParameters();
                            if (ps.Length == argc && (argc == 0 || ps[0].ParameterType == typeof(bool)))
                            {
                                found = m;
                                break;
                            }
                        }
                        if (found != null)
                        {
                            map[n] = found;
                            break;
                        }
                    }
                }
                s_Lifecycle[type] = map;
            }
            MethodInfo mi;
            return map.TryGetValue(name, out mi) ? mi : null;
        }

        internal static void CallLifecycle(MonoBehaviour b, string name)
        {
            MethodInfo m = FindLifecycle(b.GetType(), name);
            if (m != null) Call(b, m, null);
        }

        internal static void CallLifecycle(MonoBehaviour b, string name, bool arg)
        {
            MethodInfo m = FindLifecycle(b.GetType(), name);
            if (m != null) Call(b, m, new object[] { arg });
        }

        // Invokes and, like Unity, logs (and records) an exception instead of passing it on. A method that
        // returns IEnumerator on a MonoBehaviour runs as a coroutine.
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
            {
                StartCoroutine(mb, routine);
            }
        }

        internal static void Report(Exception e)
        {
            s_Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine();
            c.m_Owner = owner;
            c.m_Root = routine;
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator root)
        {
            foreach (Coroutine c in s_Coroutines)
            {
                if (ReferenceEquals(c.m_Owner, owner) && (root == null || ReferenceEquals(c.m_Root, root)))
                {
                    c.Stop();
                }
            }
        }

        private static void Step(Coroutine c)
        {
            while (true)
            {
                if (c.m_Done) return;
                MonoBehaviour owner = c.m_Owner;
                if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
                {
                    c.Stop();
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    c.Stop();
                    return;
                }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        c.m_Done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.m_Stack.Push((IEnumerator)y);
                    continue;
                }
                c.m_WaitFrame = Time.frameCount + 1;
                c.m_WaitTime = 0f;
                c.m_WaitEndOfFrame = false;
                c.m_WaitOp = null;
                c.m_WaitCoroutine = null;
                if (y is WaitForSeconds)
                {
                    c.m_WaitTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    c.m_WaitEndOfFrame = true;
                    c.m_WaitFrame = s_InFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else if (y is AsyncOperation)
                {
                    c.m_WaitOp = (AsyncOperation)y;
                }
                else if (y is Coroutine)
                {
                    c.m_WaitCoroutine = (Coroutine)y;
                }
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_WaitEndOfFrame != endOfFrame) continue;
                if (Time.frameCount < c.m_WaitFrame) continue;
                if (c.m_WaitTime > Time.time) continue;
                if (c.m_WaitOp != null && !c.m_WaitOp.isDone) continue;
                if (c.m_WaitCoroutine != null && !c.m_WaitCoroutine.m_Done) continue;
                Step(c);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            var e = new InvokeEntry();
            e.Owner = owner;
            e.Method = method;
            e.Due = Time.time + Math.Max(0f, delay);
            e.MinFrame = s_InFrame ? Time.frameCount + 1 : Time.frameCount;
            s_Invokes.Add(e);
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Due > Time.time || Time.frameCount < e.MinFrame) continue;
                s_Invokes.Remove(e);
                if (!Object.IsAlive(e.Owner)) continue;
                MethodInfo m = null;
                for (Type k = e.Owner.GetType(); k != null && m == null; k = k.BaseType)
                {
                    m = k.GetMethod(e.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                Call(e.Owner, m, null);
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        private static void RunDestroys()
        {
            if (s_Destroys.Count == 0) return;
            var due = new List<Object>();
            for (int i = s_Destroys.Count - 1; i >= 0; i--)
            {
                if (s_Destroys[i].Value <= Time.time)
                {
                    due.Insert(0, s_Destroys[i].Key);
                    s_Destroys.RemoveAt(i);
                }
            }
            foreach (Object o in due)
            {
                if (Object.IsAlive(o)) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Teardown(mb);
                c.m_Destroyed = true;
                if (c.gameObject != null) c.gameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = new List<Transform>(go.transform.SelfAndDescendants());
            var behaviours = new List<MonoBehaviour>();
            foreach (Transform t in all)
            {
                foreach (Component c in t.gameObject.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_Destroyed) behaviours.Add(mb);
                }
            }
            // Like Unity: OnDisable for all, then OnDestroy for all, then the objects are gone.
            foreach (MonoBehaviour mb in behaviours) Disable(mb);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Awoken && !mb.m_Destroyed) CallLifecycle(mb, "OnDestroy");
            }
            Transform p = go.transform.m_Parent;
            if (p != null) p.m_Children.Remove(go.transform);
            else RemoveRoot(go);
            foreach (Transform t in all)
            {
                t.gameObject.m_Destroyed = true;
                foreach (Component c in t.gameObject.m_Components) c.m_Destroyed = true;
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.m_EnableSent)
            {
                mb.m_EnableSent = false;
                CallLifecycle(mb, "OnDisable");
            }
            StopCoroutines(mb, null);
            CancelInvoke(mb, null);
        }

        private static void Teardown(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            Disable(mb);
            if (mb.m_Awoken)
            {
                CallLifecycle(mb, "OnDestroy");
            }
            mb.m_Destroyed = true;
        }

        // ---- activation ----

        // After SetActive, SetParent or Instantiate: Awake/OnEnable/OnDisable for every behaviour below go.
        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_IsTemplate || go.m_Destroyed) return;
            foreach (Transform t in go.transform.SelfAndDescendants())
            {
                foreach (Component c in t.gameObject.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) mb.RefreshState();
                }
            }
        }
    }
}
