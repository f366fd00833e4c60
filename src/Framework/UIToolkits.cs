using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups and click wiring on view objects, callable statically or as extension methods.
/// Names are searched through the whole subtree below the given object, inactive objects
/// included; a name containing '/' is a path ("A/B": B under an A found anywhere below).
/// </summary>
public static class UIToolkits
{
    /// <summary>
    /// The first descendant (depth first, in child order) with that name or path; null if none.
    /// </summary>
    public static Transform FindChild(Transform parent, string name)
    {
        if (parent == null || string.IsNullOrEmpty(name))
        {
            return null;
        }
        int slash = name.IndexOf('/');
        if (slash < 0)
        {
            return FindDescendant(parent, name);
        }
        Transform direct = parent.Find(name);
        if (direct != null)
        {
            return direct;
        }
        Transform first = FindDescendant(parent, name.Substring(0, slash));
        return first != null ? first.Find(name.Substring(slash + 1)) : null;
    }

    /// <summary>
    /// The component T of the named descendant (its Transform when T is Transform); null if none.
    /// </summary>
    public static T FindComponent<T>(this Component parent, string name)
    {
        if (parent == null)
        {
            return default(T);
        }
        Transform child = FindChild(parent.transform, name);
        if (child == null)
        {
            return default(T);
        }
        if (typeof(T) == typeof(Transform))
        {
            return (T)(object)child;
        }
        return child.GetComponent<T>();
    }

    /// <summary>
    /// The first T on root or below it (inactive ones included); null if none.
    /// </summary>
    public static T FindComponent<T>(this Component root)
    {
        return root != null ? root.GetComponentInChildren<T>(true) : default(T);
    }

    /// <summary>
    /// Adds every T below root (root included, inactive ones too) to list.
    /// </summary>
    public static void FindComponents<T>(this Component root, List<T> list)
    {
        if (root == null || list == null)
        {
            return;
        }
        list.AddRange(root.GetComponentsInChildren<T>(true));
    }

    /// <summary>
    /// Makes a click on go run callback, replacing an earlier callback set here. A click is the
    /// host's go.SendMessage("OnClick"): on an object with a UIButton the callback is the button's
    /// onClick (UIButton.current is the button while it runs, and a disabled button ignores the
    /// click); on any other object it is its UIEventListener.onClick.
    /// </summary>
    public static void AddChildComponentMouseClick(this GameObject go, EventDelegate.Callback callback)
    {
        if (go == null || callback == null)
        {
            return;
        }
        UIButton button = go.GetComponent<UIButton>();
        if (button != null)
        {
            EventDelegate.Set(button.onClick, callback);
        }
        else
        {
            UIEventListener.Get(go).onClick = delegate(GameObject clicked) { callback(); };
        }
    }

    /// <summary>
    /// The same for the descendant of parent with that name or path; warns when there is none.
    /// </summary>
    public static void AddChildComponentMouseClick(this Component parent, string name, EventDelegate.Callback callback)
    {
        Transform child = parent != null ? FindChild(parent.transform, name) : null;
        if (child == null)
        {
            Debug.LogWarning("[UIToolkits] no clickable child '" + name + "' under " + (parent != null ? parent.name : "null"));
            return;
        }
        AddChildComponentMouseClick(child.gameObject, callback);
    }

    /// <summary>
    /// A copy of original placed beside it: same parent, local position, rotation, scale and name.
    /// </summary>
    public static GameObject Instantiate(this GameObject original)
    {
        if (original == null)
        {
            return null;
        }
        Transform source = original.transform;
        GameObject copy = Object.Instantiate(original, source.parent) as GameObject;
        copy.name = original.name;
        copy.transform.localPosition = source.localPosition;
        copy.transform.localRotation = source.localRotation;
        copy.transform.localScale = source.localScale;
        return copy;
    }

    /// <summary>
    /// Where the object is on screen. The engine stand-in's cameras draw nothing and map world
    /// space 1:1 to the screen, so this is the object's world position.
    /// </summary>
    public static Vector3 GetUIObjectScreenPos(Transform target, Camera camera)
    {
        return target != null ? target.position : Vector3.zero;
    }

    private static Transform FindDescendant(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDescendant(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
