using UnityEngine;

/// <summary>
/// Conversions between the engine's 2D and 3D vectors.
/// </summary>
public static class VectorExtensions
{
    /// <summary>Drops z.</summary>
    public static Vector2 AsVector2(this Vector3 v) => new Vector2(v.x, v.y);

    /// <summary>Adds the given z.</summary>
    public static Vector3 AsVector3(this Vector2 v, float z) => new Vector3(v.x, v.y, z);
}
