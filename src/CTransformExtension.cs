using UnityEngine;

public static class CTransformExtension
{
    /// <summary>
    /// The names from the root down to this object, joined by '/'.
    /// </summary>
    public static string FullObjectPath( this Transform transform )
    {
        if( transform.parent == null )
            return transform.name;

        return transform.parent.FullObjectPath() + "/" + transform.name;
    }
}
