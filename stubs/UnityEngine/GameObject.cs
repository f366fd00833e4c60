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

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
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

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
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

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        private static bool Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (go.m_Destroyed) return false;
            if (!includeInactive && !go.activeInHierarchy) return false;
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && c is T)
                {
                    list.Add((T)(object)c);
                    if (firstOnly) return true;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (Collect(child.gameObject, includeInactive, list, firstOnly) && firstOnly) return true;
            }
            return false;
        }

        // Finds an active scene object by name, or by path "A/B" ("/A/B": A is a root).
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject root in EngineLoop.RootsSnapshot())
                {
                    GameObject found = FindByName(root, name);
                    if (found != null) return found;
                }
                return null;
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

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return null;
            if (go.name == name) return go;
            foreach (Transform c in go.m_Transform.m_Children)
            {
                GameObject f = FindByName(c.gameObject, name);
                if (f != null) return f;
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

        public void SendMessage(string methodName)
        {
            Messaging.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            Messaging.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messaging.Send(this, methodName, null, false, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messaging.Send(this, methodName, value, true, options);
        }

    }

    // SendMessage: calls the method of that name (any access level) on every component of the object.
    internal static class Messaging
    {
        private static readonly Dictionary<string, MethodInfo[]> s_Cache = new Dictionary<string, MethodInfo[]>();

        private static MethodInfo[] Candidates(Type t, string name)
        {
            string key = t.AssemblyQualifiedName + "|" + name;
            MethodInfo[] found;
            if (s_Cache.TryGetValue(key, out found)) return found;
            var list = new List<MethodInfo>();
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                }
            }
            found = list.ToArray();
            s_Cache[key] = found;
            return found;
        }

        internal static bool Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            if (!Object.IsAlive(go)) return false;
            bool received = false;
            if (go.m_IsTemplate || go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    MethodInfo m = Pick(Candidates(c.GetType(), methodName), value, hasValue);
                    if (m == null) continue;
                    received = true;
                    object[] args;
                    if (m.GetParameters().Length == 0)
                    {
                        args = new object[0];
                    }
                    else
                    {
                        Type pt = m.GetParameters()[0].ParameterType;
                        object a = value;
                        if (a == null && pt.IsValueType) a = Activator.CreateInstance(pt);
                        args = new object[] { a };
                    }
                    EngineLoop.Call(c, m, args);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
            return received;
        }

        private static MethodInfo Pick(MethodInfo[] candidates, object value, bool hasValue)
        {
            MethodInfo zero = null;
            MethodInfo one = null;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    if (zero == null) zero = m;
                }
                else if (one == null)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null || pt.IsInstanceOfType(value))
                    {
                        one = m;
                    }
                }
            }
            if (hasValue && value != null) return one ?? zero;
            return zero ?? one;
        }
    }
}
