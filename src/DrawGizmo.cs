/*
 * Component holding a color and a radius, with no behaviour of its own.
 */
using UnityEngine;

public class DrawGizmo : MonoBehaviour {

  public Color color;
  public float radius = 0.05f;

}
