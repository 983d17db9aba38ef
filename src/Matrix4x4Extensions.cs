using UnityEngine;

public static class Matrix4x4Extensions {

  // multiply only the top 2 rows of
  //
  // [
  // m00 m01 m02 m03
  // m10 m11 m12 m13
  // m20 m21 m22 m23
  // m30 m31 m32 m33
  // ]
  //
  // with point. We create 2d version instead of using
  // Matrix4x4.MultiplyPoint3x4(Vector3 2d [z = 0])
  // because in combination with Unity2d (orthographic) Camera
  // and Unity2d Renderer, Z value will become 1 erronously
  public static Vector2 Multiply2x4(this Matrix4x4 mat, Vector2 point) {
    Vector2 v;
    // z is taken as 0, so column 2 drops out; an identity matrix with translation (3,4) maps (1,1)
    // to (4,5).
    v.x = mat.m00 * point.x + mat. m01 * point.y + 0.0f + mat.m03;
    v.y = mat.m10 * point.x + mat. m11 * point.y + 0.0f + mat.m13;
    return v;
  }

  // return object position (in x,y,z)
  public static Vector3 Position(this Matrix4x4 mat) {
    // Translation column; this is the position only for an affine matrix.
    return new Vector3(mat.m03, mat.m13, mat.m23);
  }

}
