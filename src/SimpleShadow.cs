using UnityEngine;

// make this gameobject follow X, Z of target gameobject
// and scale the gameobject to fit the bounds of target
public class SimpleShadow : MonoBehaviour {

  public Transform target;

  private Vector3 _originalPosition;
  private Vector3 _originalScale;
  private Quaternion _originalRotation;
  private Vector3 _originalBounds;

  private Renderer _targetRenderer;

  void Start() {
    _originalScale = transform.localScale;
    _originalPosition = transform.position;
    _originalRotation = transform.rotation;
    // Only a MeshRenderer is searched; without one the shadow moves but never rescales.
    _targetRenderer = target.GetComponentInChildren<MeshRenderer>();
    if (_targetRenderer != null) {
      _originalBounds = _targetRenderer.bounds.size;
    }
  }

  /// <summary>
  /// LateUpdate runs after Update, so the target has already moved this frame.
  /// </summary>
  void LateUpdate() {

    // adjust x and z
    var n = target.position;
    n.y = _originalPosition.y;
    transform.position = n;

    // scaling based on target x and z size
    if (_targetRenderer != null) {
      // Current bounds over starting bounds; width 2 growing to 3 gives x scale 1.5, while y keeps
      // its original scale.
      var s = Utils.MemberWiseDivision(_targetRenderer.bounds.size, _originalBounds);
      s.y = _originalScale.y;

      // asset sometimes give our division weird input (infinite)
      // just check it
      if (float.IsNaN(s.x)) {
        s.x = 0.0f;
      }
      if (float.IsNaN(s.y)) {
        s.y = 0.0f;
      }
      if (float.IsNaN(s.z)) {
        s.z = 0.0f;
      }
      transform.localScale = Vector3.Scale(_originalScale, s);
    }

    // always use original rotation, just in case
    transform.rotation = _originalRotation;
  }

}
