// Stand-in for the Unity engine (UnityEngine): Resources.Load over the repo's Resources/ folder. A view
// (Resources/<path>.prefab, the text format below) becomes a prefab template: a GameObject outside the
// scene (no lifecycle, not found by GameObject.Find) that callers Instantiate. Any other file
// Resources/<path>.<ext> becomes a TextAsset. Not the real engine.
//
// View format, one GameObject per line, two spaces of indent per level:
//     UILogin
//       Bg +UISprite spriteName=login_bg depth=1
//       StartBtn +UIButton +BoxCollider
//         Label +UILabel text="Start game"
//       DebugBoard active=false pos=0,120,0
// Tokens after the name and before the first '+' set the object: active=true|false, pos=x,y,z,
// scale=x,y,z. "+TypeName" adds a component (looked up by simple name in all loaded assemblies);
// the key=value tokens after it set that component's public field or property. Values with spaces are
// double-quoted. Blank lines are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

        internal static void ClearCache()
        {
            s_Prefabs.Clear();
        }

        private static string Folder
        {
            // This stub reads only the single Resources folder at the repo root, whereas Unity
            // merges every folder named Resources in the project.
            get { return Path.Combine(Application.RootPath, "Resources"); }
        }

        // The view Resources/<path>.prefab, else the first other file Resources/<path>.<ext>; null if none.
        public static Object Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            return (Object)LoadPrefab(path) ?? LoadText(path);
        }

        private static GameObject LoadPrefab(string path)
        {
            GameObject cached;
            if (s_Prefabs.TryGetValue(path, out cached) && Object.IsAlive(cached)) return cached;
            string file = Path.Combine(Folder, path + ".prefab");
            if (!File.Exists(file)) return null;
            GameObject root = ViewParser.Parse(file, File.ReadAllLines(file));
            s_Prefabs[path] = root;
            return root;
        }

        private static TextAsset LoadText(string path)
        {
            string full = Path.Combine(Folder, path);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            // Any extension other than .prefab becomes a TextAsset, and the first file in ordinal
            // name order wins. Unity makes TextAssets only from its supported text file types.
            var files = new List<string>(Directory.GetFiles(dir, name + ".*"));
            files.Sort(StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (Path.GetFileNameWithoutExtension(f) != name || f.EndsWith(".prefab", StringComparison.Ordinal)) continue;
                return new TextAsset(File.ReadAllText(f), name);
            }
            return null;
        }
    }

    internal static class ViewParser
    {
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        private static Exception Error(string file, int line, string message)
        {
            return new FormatException(string.Format("{0}:{1}: {2}", file, line, message));
        }

        public static GameObject Parse(string file, string[] lines)
        {
            GameObject root = null;
            var stack = new List<GameObject>();
            for (int i = 0; i < lines.Length; i++)
            {
                int lineNo = i + 1;
                string raw = lines[i].TrimEnd('\r', ' ', '\t');
                string trimmed = raw.TrimStart(' ');
                if (trimmed.Length == 0) continue;
                int indent = raw.Length - trimmed.Length;
                if (trimmed[0] == '\t') throw Error(file, lineNo, "indent with spaces, not tabs");
                if (indent % 2 != 0) throw Error(file, lineNo, "indent must be a multiple of two spaces");
                int level = indent / 2;
                if (level == 0 && root != null) throw Error(file, lineNo, "a view has a single root object");
                if (level > stack.Count) throw Error(file, lineNo, "indent is deeper than one level below the line above");
                List<string> tokens = Tokenize(file, lineNo, trimmed);

                GameObject go = GameObject.CreateDetached(tokens[0]);
                if (level == 0)
                {
                    root = go;
                }
                else
                {
                    Transform parent = stack[level - 1].transform;
                    go.transform.m_Parent = parent;
                    parent.m_Children.Add(go.transform);
                }
                stack.RemoveRange(level, stack.Count - level);
                stack.Add(go);

                Component current = null;
                for (int t = 1; t < tokens.Count; t++)
                {
                    string tok = tokens[t];
                    if (tok.StartsWith("+"))
                    {
                        Type type;
                        try
                        {
                            type = FindComponentType(tok.Substring(1));
                        }
                        catch (FormatException e)
                        {
                            throw Error(file, lineNo, e.Message);
                        }
                        if (type == null) throw Error(file, lineNo, "unknown component type '" + tok.Substring(1) + "'");
                        current = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                        continue;
                    }
                    int eq = tok.IndexOf('=');
                    if (eq <= 0) throw Error(file, lineNo, "expected key=value or +Component, got '" + tok + "'");
                    string key = tok.Substring(0, eq);
                    string value = tok.Substring(eq + 1);
                    try
                    {
                        if (current == null) SetObjectValue(go, key, value);
                        else SetMember(current, key, value);
                    }
                    catch (Exception e)
                    {
                        throw Error(file, lineNo, e.Message);
                    }
                }
            }
            if (root == null) throw Error(file, 1, "empty view");
            return root;
        }

        private static List<string> Tokenize(string file, int lineNo, string text)
        {
            var tokens = new List<string>();
            var sb = new StringBuilder();
            bool inQuotes = false;
            bool has = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                    has = true;
                }
                else if (c == ' ' || c == '\t')
                {
                    if (has)
                    {
                        tokens.Add(sb.ToString());
                        sb.Length = 0;
                        has = false;
                    }
                }
                else
                {
                    sb.Append(c);
                    has = true;
                }
            }
            if (inQuotes) throw Error(file, lineNo, "unclosed quote");
            if (has) tokens.Add(sb.ToString());
            return tokens;
        }

        private static void SetObjectValue(GameObject go, string key, string value)
        {
            switch (key)
            {
                case "active":
                    go.m_ActiveSelf = (bool)Convert(value, typeof(bool));
                    break;
                case "pos":
                    go.transform.m_LocalPosition = (Vector3)Convert(value, typeof(Vector3));
                    break;
                case "scale":
                    go.transform.m_LocalScale = (Vector3)Convert(value, typeof(Vector3));
                    break;
                default:
                    throw new FormatException("unknown object setting '" + key + "' (active, pos, scale)");
            }
        }

        private static void SetMember(Component c, string key, string value)
        {
            Type t = c.GetType();
            PropertyInfo p = t.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
            {
                p.SetValue(c, Convert(value, p.PropertyType), null);
                return;
            }
            FieldInfo f = t.GetField(key, BindingFlags.Instance | BindingFlags.Public);
            if (f != null)
            {
                f.SetValue(c, Convert(value, f.FieldType));
                return;
            }
            throw new FormatException(t.Name + " has no field or settable property '" + key + "'");
        }

        private static object Convert(string value, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return value;
            if (type == typeof(int)) return int.Parse(value, NumberStyles.Integer, inv);
            if (type == typeof(float)) return float.Parse(value, NumberStyles.Float, inv);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(Vector2))
            {
                float[] v = Floats(value, 2, 2);
                return new Vector2(v[0], v[1]);
            }
            if (type == typeof(Vector3))
            {
                float[] v = Floats(value, 2, 3);
                return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
            }
            if (type == typeof(Vector4))
            {
                float[] v = Floats(value, 2, 4);
                return new Vector4(v[0], v[1], v.Length > 2 ? v[2] : 0f, v.Length > 3 ? v[3] : 0f);
            }
            if (type == typeof(Color))
            {
                float[] v = Floats(value, 3, 4);
                return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
            }
            throw new FormatException("cannot set a value of type " + type.Name + " from text");
        }

        private static float[] Floats(string value, int min, int max)
        {
            string[] parts = value.Split(',');
            if (parts.Length < min || parts.Length > max)
            {
                throw new FormatException("expected " + min + " to " + max + " comma-separated numbers, got '" + value + "'");
            }
            var r = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                r[i] = float.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return r;
        }

        // By simple (or full) name over all loaded assemblies, preferring a Component type.
        private static Type FindComponentType(string name)
        {
            Type found;
            if (s_Types.TryGetValue(name, out found)) return found;
            var matches = new List<Type>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t == null) continue;
                    if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        matches.Add(t);
                    }
                }
            }
            if (matches.Count == 0) return null;
            found = matches[0];
            if (matches.Count > 1)
            {
                found = null;
                foreach (Type t in matches)
                {
                    if (string.IsNullOrEmpty(t.Namespace))
                    {
                        if (found != null) throw new FormatException("component type name '" + name + "' is ambiguous");
                        found = t;
                    }
                }
                if (found == null) throw new FormatException("component type name '" + name + "' is ambiguous; use the full name");
            }
            s_Types[name] = found;
            return found;
        }
    }
}
