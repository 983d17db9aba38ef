/*
 * Converts a local-space box into the axis-aligned box that encloses it after an affine transform,
 * by summing the absolute components of each transformed extent axis.
 */
using UnityEngine;

public static class BoundsExtensions {
  public static Bounds TransformBounds(this Bounds localBounds, Matrix4x4 trs) {
    Vector3 center = trs.MultiplyPoint3x4(localBounds.center);

    Vector3 extents = localBounds.extents;
    Vector3 axisX = trs.MultiplyVector(new Vector3(extents.x, 0f, 0f));
    Vector3 axisY = trs.MultiplyVector(new Vector3(0f, extents.y, 0f));
    Vector3 axisZ = trs.MultiplyVector(new Vector3(0f, 0f, extents.z));

    // Example: a 90° Z rotation turns extents (2,1,0) into axes (0,2,0) and (-1,0,0), giving
    // extents (1,2,0).
    extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
    extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
    extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

    return new Bounds{ center = center, extents = extents };

  }
}
