// Stand-in for the Unity engine (UnityEngine): the Object base class with Unity's "fake null",
// Instantiate (deep copy of a hierarchy) and Destroy. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name;
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        internal static bool IsAlive(Object o)
        {
            return (object)o != null && !o.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // Destroyed objects compare equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive && !yAlive) return true;
            if (!xAlive || !yAlive) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null);
        }

        // The copy keeps its local position under parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent);
        }

        // Removed at the end of the frame, with its children (the game only destroys whole objects).
        public static void Destroy(GameObject obj)
        {
            if (IsAlive(obj)) EngineLoop.QueueDestroy(obj);
        }

        // There is a single scene in the stand-in: nothing is unloaded, so this only records the wish.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    // Deep copy for Instantiate: the hierarchy, every component and its instance fields; references to
    // objects inside the copied hierarchy point at the copies.
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcRoot;
            // Only GameObjects and Components can be copied here, and any other Object type
            // throws. Unity's Instantiate also copies other Object types, such as a
            // ScriptableObject or a Material.
            if (original is GameObject) srcRoot = (GameObject)original;
            else if (original is Component) srcRoot = ((Component)original).gameObject;
            else throw new ArgumentException("Instantiate: cannot copy " + original.GetType().Name);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copyRoot = CopyTree(srcRoot, map, pairs);
            copyRoot.name = srcRoot.name + "(Clone)";

            // Fields after every object exists, so references can be remapped.
            var visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var p in pairs)
            {
                CopyFields(p.Key, p.Value, map, visited);
            }

            Transform src = srcRoot.transform;
            Transform dst = copyRoot.transform;
            bool live = parent == null || !parent.gameObject.m_IsTemplate;
            SetTemplate(copyRoot, !live);
            if (parent == null)
            {
                dst.m_LocalPosition = src.position;
                dst.m_LocalScale = src.lossyScale;
                dst.m_LocalRotation = src.localRotation;
                if (live) EngineLoop.AddRoot(copyRoot);
            }
            else
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
            }
            if (live)
            {
                EngineLoop.RefreshActivation(copyRoot);
            }

            if (original is GameObject) return copyRoot;
            return (Object)map[original];
        }

        private static void SetTemplate(GameObject go, bool template)
        {
            go.m_IsTemplate = template;
            foreach (Transform c in go.transform.m_Children)
            {
                SetTemplate(c.gameObject, template);
            }
        }

        private static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = GameObject.CreateDetached(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.m_LocalPosition = src.transform.m_LocalPosition;
            dst.transform.m_LocalRotation = src.transform.m_LocalRotation;
            dst.transform.m_LocalScale = src.transform.m_LocalScale;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = dst.CreateComponent(c.GetType());
                if (c is Behaviour) ((Behaviour)nc).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (child.gameObject.m_Destroyed) continue;
                GameObject cc = CopyTree(child.gameObject, map, pairs);
                cc.transform.m_Parent = dst.transform;
                dst.transform.m_Children.Add(cc.transform);
            }
            return dst;
        }

        private static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        private static List<FieldInfo> FieldsOf(Type t)
        {
            List<FieldInfo> list;
            if (s_Fields.TryGetValue(t, out list)) return list;
            list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(Behaviour) && k != typeof(MonoBehaviour) && k != typeof(Component)
                && k != typeof(Object) && k != typeof(object); k = k.BaseType)
            {
                // Every instance field is copied here, private ones included, unless it is marked
                // [NonSerialized]. Unity copies only the fields it serializes, which are public
                // fields and those marked [SerializeField]. In Unity, other private fields keep
                // the value the copy's constructor set.
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Like Unity, [NonSerialized] fields keep what the copy's constructor set.
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    list.Add(f);
                }
            }
            s_Fields[t] = list;
            return list;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                object v = f.GetValue(src);
                if (v is Delegate)
                {
                    // Unity does not copy delegates: the copy keeps what its constructor set.
                    continue;
                }
                f.SetValue(dst, CloneValue(v, map, visited, 0));
            }
        }

        private static object CloneValue(object v, Dictionary<object, object> map, Dictionary<object, object> visited, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object)
            {
                object m;
                return map.TryGetValue(v, out m) ? m : v;
            }
            if (depth > 16) return v;
            object done;
            if (visited.TryGetValue(v, out done)) return done;
            if (t.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return v;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                visited[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CloneValue(a.GetValue(i), map, visited, depth + 1), i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                visited[v] = nl;
                foreach (object e in (IList)v)
                {
                    nl.Add(CloneValue(e, map, visited, depth + 1));
                }
                return nl;
            }
            if (t.IsValueType)
            {
                // Structs are copied by value; a struct holding references keeps them.
                return v;
            }
#pragma warning disable SYSLIB0050
            bool serializable = (t.Attributes & TypeAttributes.Serializable) != 0;
#pragma warning restore SYSLIB0050
            if (serializable && !(v is Delegate) && !IsSystemType(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                // A serializable plain class (Unity copies these by value), e.g. an event entry.
                object n = Activator.CreateInstance(t);
                visited[v] = n;
                // Inside a nested serializable class, every field is copied here, even
                // [NonSerialized] and private ones, and delegates are copied by reference. Unity
                // copies only the fields it serializes.
                foreach (FieldInfo f in AllFields(t))
                {
                    object fv = f.GetValue(v);
                    if (fv is Delegate)
                    {
                        f.SetValue(n, fv);
                        continue;
                    }
                    f.SetValue(n, CloneValue(fv, map, visited, depth + 1));
                }
                return n;
            }
            // Any other reference, such as a Dictionary, a HashSet or an instance of a
            // non-serializable class, ends up shared between the original and the copy. Unity does
            // not serialize these, so there the copy keeps what its constructor set.
            return v;
        }

        private static bool IsSystemType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.") || ns.StartsWith("Newtonsoft.");
        }

        private static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }
    }
}
