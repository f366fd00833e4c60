// Stand-in for the Unity engine (UnityEngine): GameObject with its components, active state, Find and
// SendMessage. Not the real engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // Part of a prefab template (Resources.Load) rather than the scene: no lifecycle, not found by Find.
        internal bool m_IsTemplate;

        public GameObject(string name) : this(name, false)
        {
        }

        private GameObject(string name, bool template)
        {
            this.name = name;
            m_IsTemplate = template;
            m_Transform = (Transform)CreateComponent(typeof(Transform));
            if (!template)
            {
                EngineLoop.AddRoot(this);
            }
        }

        // An object outside the scene (a prefab template or a copy being built).
        internal static GameObject CreateDetached(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = m_Transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // Calling SetActive on an object that has already been destroyed does nothing in this
            // stub, whereas Unity throws a MissingReferenceException.
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            if (!m_IsTemplate) EngineLoop.RefreshActivation(this);
        }

        internal Component CreateComponent(Type type)
        {
            Component c;
            GameObject prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                Component.s_Constructing = prev;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                throw new ArgumentException("AddComponent: not a component type: " + componentType);
            }
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            Component c = CreateComponent(componentType);
            if (!m_IsTemplate && c is MonoBehaviour)
            {
                ((MonoBehaviour)c).RefreshState();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Collect(child.gameObject, includeInactive, list);
            }
        }

        // Finds an active scene object by name, or by path "A/B" ("/A/B": A is a root).
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
            {
                var named = new List<GameObject>();
                foreach (GameObject root in EngineLoop.RootsSnapshot())
                {
                    CollectByName(root, name, named, false);
                }
                return named.Count > 0 ? named[0] : null;
            }
            bool rootOnly = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            var starts = new List<GameObject>();
            foreach (GameObject root in EngineLoop.RootsSnapshot())
            {
                if (root.name == first) starts.Add(root);
            }
            if (!rootOnly)
            {
                foreach (GameObject root in EngineLoop.RootsSnapshot())
                {
                    CollectByName(root, first, starts, true);
                }
            }
            foreach (GameObject s in starts)
            {
                if (!s.activeInHierarchy) continue;
                Transform t = rest == null ? s.transform : s.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        private static void CollectByName(GameObject go, string name, List<GameObject> list, bool isRoot)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            if (!isRoot && go.name == name) list.Add(go);
            foreach (Transform c in go.m_Transform.m_Children)
            {
                CollectByName(c.gameObject, name, list, false);
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messaging.Send(this, methodName, options);
        }
    }

    // SendMessage: calls the method of that name without parameters (any access level) on every component
    // of the object.
    internal static class Messaging
    {
        private static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();

        private static MethodInfo Find(Type t, string name)
        {
            string key = t.AssemblyQualifiedName + "|" + name;
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found)) return found;
            for (Type k = t; k != null && k != typeof(object) && found == null; k = k.BaseType)
            {
                found = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            s_Cache[key] = found;
            return found;
        }

        internal static void Send(GameObject go, string methodName, SendMessageOptions options)
        {
            if (!Object.IsAlive(go)) return;
            bool received = false;
            if (go.m_IsTemplate || go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    MethodInfo m = Find(c.GetType(), methodName);
                    if (m == null) continue;
                    received = true;
                    EngineLoop.Call(c, m, null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
