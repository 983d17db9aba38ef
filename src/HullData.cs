/*
 * Stores hull outlines as arrays of 2D points in an asset; each HullPath copies its input array,
 * then scales and offsets every point.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class HullData : ScriptableObject
{
    public HullPath[] paths;
}

[Serializable]
public class HullPath
{
    public Vector2[] path;

    public HullPath(Vector2[] path, Vector2 offset = new Vector2(), float scaleX = 1f, float scaleY = 1f)
    {
        this.path = new Vector2[path.Length];
        Array.Copy(path, this.path, this.path.Length);
        // Example: point (1,2) with scale (2,1) and offset (0,5) becomes (2,7).
        if (offset.sqrMagnitude > 0 || scaleX != 1f || scaleY != 1f)
        {
            Vector2 scale = new Vector2(scaleX, scaleY);
            for (int i = 0; i < this.path.Length; i++)
            {
                this.path[i] = Vector2.Scale(this.path[i], scale) + offset;
            }
        }
    }
}
