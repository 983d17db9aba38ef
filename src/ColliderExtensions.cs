/*
 * Sphere-collider ray test limited to 100 units, discarding hit details.
 */
using UnityEngine;

public static class ColliderExtensions {

  public static bool Raycast(this SphereCollider collider, Ray ray) {
    RaycastHit hit;
    return collider.Raycast(ray, out hit, 100.0f);
  }

}
