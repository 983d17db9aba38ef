// Stand-in for the Collider2DOptimization package's component: simplifies its sibling PolygonCollider2D's paths.
using System.Collections.Generic;
using UnityEngine;

namespace Collider2DOptimization
{
    public class PolygonColliderOptimizer : MonoBehaviour
    {
        public double tolerance = 0.01;

        /// <summary>Replaces each path of the sibling PolygonCollider2D by its Douglas-Peucker reduction.</summary>
        public void Recompute(bool force)
        {
            PolygonCollider2D polygon = GetComponent<PolygonCollider2D>();
            if (polygon == null || (!force && tolerance <= 0))
            {
                return;
            }
            for (int i = 0; i < polygon.pathCount; i++)
            {
                List<Vector2> path = new List<Vector2>(polygon.GetPath(i));
                polygon.SetPath(i, ShapeOptimizationHelper.DouglasPeuckerReduction(path, (float)tolerance, out Bounds bounds).ToArray());
            }
        }
    }
}
