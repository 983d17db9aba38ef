/*
 * Applies the configured render queue to this renderer's own material instance at start.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour {

  public int renderQueue;

  void Start() {
    GetComponent<Renderer>().material.renderQueue = renderQueue;
  }

}
