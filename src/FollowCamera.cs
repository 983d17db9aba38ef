/*
 * Keeps this object positioned and scaled so it lines up, on the base camera's screen, with a
 * target renderer seen through the target camera. Awake records the initial screen offset between
 * the two, their screen-size ratio and this object's starting transform. Update projects the
 * target's offset screen point through the base camera onto a plane facing Z at the original
 * position, then scales by the current size ratio times the initial one.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {

  public Camera baseCamera;
  public Camera targetCamera;

  public MeshRenderer baseRenderer;
  public MeshRenderer targetRenderer;

  private Vector3 _originalPosition;
  private Vector3 _originalScale;
  private Vector3 _baseScale;

  private Vector3 _offset;
  private Vector3 _scaleRatio;

  public void Awake() {
    _offset = baseCamera.WorldToScreenPoint(transform.position) - targetCamera.WorldToScreenPoint(targetRenderer.transform.position);
    _baseScale = targetRenderer.transform.localScale;
    _originalPosition = transform.position;
    _originalScale = transform.localScale;
    _scaleRatio = Utils.MemberWiseDivision(ComputeScreenBounds(baseRenderer, baseCamera), ComputeScreenBounds(targetRenderer, targetCamera));
  }

  private Vector3 GetTargetPosition(Vector3 offset = default(Vector3)) {
    var screenPos = targetCamera.WorldToScreenPoint(targetRenderer.transform.position) + offset;
    var ray = baseCamera.ScreenPointToRay(screenPos);
    var plane = new Plane(Vector3.forward, _originalPosition);
    float distance;
    plane.Raycast(ray, out distance);
    return ray.GetPoint(distance);
  }

  private Vector2 ComputeScreenBounds(Renderer renderer, Camera camera) {
    var bounds = renderer.bounds;
    Vector2 min = camera.WorldToScreenPoint(bounds.min);
    Vector2 max = camera.WorldToScreenPoint(bounds.max);
    return Utils.MemberWiseAbs(max - min);
  }

  public void Update() {

    var bgSize = ComputeScreenBounds(targetRenderer, targetCamera);

    baseRenderer.transform.localScale = _originalScale;
    var anSize = ComputeScreenBounds(baseRenderer, baseCamera);

    var p = GetTargetPosition(_offset);
    p.z = _originalPosition.z;
    transform.position = p;

    // An inactive target or one with zero screen size gives zero scale, hiding the object.
    var scale = targetRenderer.gameObject.activeSelf && bgSize.sqrMagnitude > 0.0f ? Utils.MemberWiseDivision(bgSize, anSize) : Vector2.zero;
    scale.x *= _scaleRatio.x;
    scale.y *= _scaleRatio.y;

    transform.localScale = Vector3.Scale(_originalScale, scale);
  }

}
