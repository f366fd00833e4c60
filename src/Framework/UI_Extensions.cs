using UnityEngine;

/// <summary>
/// Shorthands on view objects, callable statically or as extension methods.
/// </summary>
public static class UI_Extensions
{
    /// <summary>
    /// The component T of the named descendant (see UIToolkits.FindComponent); null if none.
    /// </summary>
    public static T FindChild<T>(this Transform parent, string name)
    {
        return UIToolkits.FindComponent<T>(parent, name);
    }

    // Each setter changes one coordinate of the object's local position or scale.

    public static void LocalPositionX(this Component component, float x)
    {
        Transform transform = component.transform;
        Vector3 position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void LocalPositionX(this GameObject gameObject, float x)
    {
        LocalPositionX(gameObject.transform, x);
    }

    public static void LocalPositionY(this Component component, float y)
    {
        Transform transform = component.transform;
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void LocalScaleX(this Component component, float x)
    {
        Transform transform = component.transform;
        Vector3 scale = transform.localScale;
        scale.x = x;
        transform.localScale = scale;
    }
}
