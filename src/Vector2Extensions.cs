/*
 * Extends Unity's Vector2 to build a Vector3 with a chosen z.
 */
using UnityEngine;

public static class Vector2Extensions
{
    public static Vector3 ToVector3(this Vector2 vector, float z)
    {
        return new Vector3(vector.x, vector.y, z);
    }
}
