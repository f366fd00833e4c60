// Stand-in for the Unity engine (UnityEngine): the player loop (frames, lifecycle calls, coroutines,
// end-of-frame Destroy), Time and Input. Not the real engine; the host and tests drive it through EngineLoop.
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
        internal static float s_Realtime;
        internal static int s_FrameCount;

        public static float time { get { return s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        // Deterministic: advances only through EngineLoop.Frame.
        public static float realtimeSinceStartup { get { return s_Realtime; } }
        public static int frameCount { get { return s_FrameCount; } }

        internal static void ResetAll()
        {
            s_Time = 0f;
            s_DeltaTime = 0f;
            s_Realtime = 0f;
            s_FrameCount = 0;
        }
    }

    // The device's keys: a key the host presses (EngineLoop.PressKey) is down during the next frame.
    public static class Input
    {
        /// <summary>
        /// Only one key is held: a second PressKey before the frame replaces the first, whereas
        /// Unity can report several keys down in the same frame.
        /// </summary>
        internal static KeyCode s_Key;
        internal static int s_Frame = -1;

        public static bool GetKeyDown(KeyCode key)
        {
            return key == s_Key && Time.frameCount == s_Frame;
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    // Done once Time.frameCount reaches m_DoneFrame.
    public class AsyncOperation
    {
        internal int m_DoneFrame;

        public bool isDone
        {
            get { return Time.frameCount >= m_DoneFrame; }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal int m_WaitFrame;
        internal float m_WaitTime;
        internal bool m_WaitEndOfFrame;
        internal AsyncOperation m_WaitOp;

        internal Coroutine()
        {
        }
    }

    public static class EngineLoop
    {
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<GameObject> s_Destroys = new List<GameObject>();
        private static readonly List<Exception> s_Exceptions = new List<Exception>();
        private const float FixedDeltaTime = 0.02f;
        private static float s_FixedTime;
        private static bool s_InFrame;

        // Set by Application.Quit(); the host ends its loop when it sees it.
        public static bool QuitRequested { get; set; }

        // The root GameObjects of the scene (a copy).
        public static IList<GameObject> SceneRoots
        {
            get { return RootsSnapshot(); }
        }

        // Exceptions thrown by game code during lifecycle calls, coroutines and SendMessage; Unity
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

        // Runs one frame: Start for new behaviours, FixedUpdate, Update, coroutines,
        // LateUpdate, pending destroys, end-of-frame coroutines; then writes PlayerPrefs if changed.
        public static void Frame(float deltaTime)
        {
            if (deltaTime < 0f) deltaTime = 0f;
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                Time.s_DeltaTime = deltaTime;
                Time.s_Realtime += deltaTime;
                Time.s_Time += Time.s_DeltaTime;

                RunStarts();

                while (s_FixedTime + FixedDeltaTime <= Time.s_Time + 1e-6f)
                {
                    s_FixedTime += FixedDeltaTime;
                    ForEachStarted("FixedUpdate");
                }

                ForEachStarted("Update");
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
            // Changed PlayerPrefs are written after every frame here, whereas Unity by default
            // writes them to disk only on quit or an explicit Save.
            PlayerPrefs.FlushIfDirty();
        }

        // Presses a key of the device (Android's back key is Escape): Input reports it down during the
        // next frame.
        public static void PressKey(KeyCode key)
        {
            Input.s_Key = key;
            Input.s_Frame = Time.frameCount + 1;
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
                MarkDestroyed(root.transform.SelfAndDescendants());
            }
            foreach (MonoBehaviour b in s_Behaviours) b.m_Destroyed = true;
            s_Roots.Clear();
            s_Behaviours.Clear();
            foreach (Coroutine c in s_Coroutines) c.m_Done = true;
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_Exceptions.Clear();
            s_FixedTime = 0f;
            s_InFrame = false;
            QuitRequested = false;
            Input.s_Frame = -1;
            Time.ResetAll();
            PlayerPrefs.DropCache();
            Resources.ClearCache();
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
            // A Start declared to return IEnumerator is only invoked here, which builds its
            // enumerator and drops it, so its body never runs; Unity runs such a Start as a
            // coroutine.
            MethodInfo m = FindLifecycle(b.GetType(), name);
            if (m != null) Call(b, m, null);
        }

        internal static void CallLifecycle(MonoBehaviour b, string name, bool arg)
        {
            MethodInfo m = FindLifecycle(b.GetType(), name);
            if (m != null) Call(b, m, new object[] { arg });
        }

        // Invokes and, like Unity, logs (and records) an exception instead of passing it on.
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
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
            c.m_Routine = routine;
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
            {
                if (ReferenceEquals(c.m_Owner, owner)) c.m_Done = true;
            }
        }

        private static void Step(Coroutine c)
        {
            if (c.m_Done) return;
            MonoBehaviour owner = c.m_Owner;
            if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
            {
                c.m_Done = true;
                return;
            }
            bool moved;
            try
            {
                moved = c.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                moved = false;
            }
            if (!moved)
            {
                c.m_Done = true;
                return;
            }
            object y = c.m_Routine.Current;
            c.m_WaitFrame = Time.frameCount + 1;
            c.m_WaitTime = 0f;
            c.m_WaitEndOfFrame = false;
            c.m_WaitOp = null;
            // Only WaitForSeconds, WaitForEndOfFrame and AsyncOperation are handled specially; any
            // other yielded value, a nested Coroutine included, resumes on the next frame, whereas
            // Unity waits for a nested coroutine to finish.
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
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_WaitEndOfFrame != endOfFrame) continue;
                if (Time.frameCount < c.m_WaitFrame) continue;
                if (c.m_WaitTime > Time.time) continue;
                if (c.m_WaitOp != null && !c.m_WaitOp.isDone) continue;
                Step(c);
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(GameObject go)
        {
            s_Destroys.Add(go);
        }

        private static void RunDestroys()
        {
            GameObject[] due = s_Destroys.ToArray();
            s_Destroys.Clear();
            foreach (GameObject go in due) DestroyGameObject(go);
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
            MarkDestroyed(all);
        }

        private static void MarkDestroyed(IEnumerable<Transform> all)
        {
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
            StopCoroutines(mb);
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
