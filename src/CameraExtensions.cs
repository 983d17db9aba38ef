/*
 * Maps a world point to the matching screen position and depth under another camera.
 */
using UnityEngine;

public static class CameraExtensions {

  public static Vector3 Reproject(this Camera camera, Camera target, Vector3 pos) {
    var screenPos = camera.WorldToScreenPoint(pos);
    return target.ScreenToWorldPoint(screenPos);
  }

}
