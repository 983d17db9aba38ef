/*
 * Shows a ring at a given position that grows on Appear, shrinks on Disappear and scrolls its
 * texture sideways while visible. Update advances a None/Appear/Disappear state machine. _appearT
 * and _disappearT pick the scale from the two curves, while _circleAmountT tracks the ring's
 * progress and decides when a disappear ends.
 */
using UnityEngine;

public class SelectionGUI : MonoBehaviour {

  [Header("References")]
  public CircularMesh circularMesh;
	
  [Header("Settings")]
  public float appearTime = 0.5f;
  public float disappearTime = 0.3f;
  public float ringAppearTime = 0.3f;
  public float uvOffsetTime = 3f;
  public AnimationCurve appearCurve;
  public AnimationCurve disappearCurve;
		
  [Header("Vars")]
  private float _circleAmountT;
  private float _appearT;
  private float _disappearT;
  private float _uvOffset;
  private float _lastTimeInteracted;
  private int _texID;
  private bool _enabled;

  private SelectionGuiState _guiState;
  private Vector3 _endScale;

  private enum SelectionGuiState {
    None,
    Appear,
    Disappear
  }

  private void Awake() {
    _texID = Shader.PropertyToID("_MainTex");
    _endScale = transform.localScale;
    Disable();
  }
  
  private void Update() {
    float scale = 0f;
    if (_guiState == SelectionGuiState.None) {
      if (_enabled) {
        Disable();
      }
      return;
    } else if (_guiState == SelectionGuiState.Appear) {
      if (_circleAmountT < 1f) {
        _circleAmountT += Time.deltaTime / ringAppearTime;
        if (_circleAmountT > 1f) {
          _circleAmountT = 1f;
        }
      }
      _appearT += Time.deltaTime / appearTime;
      _disappearT = Mathf.Max(_disappearT - Time.deltaTime / disappearTime, 0f);
      _appearT = Mathf.Clamp01(_appearT);
      scale = _appearT > 0f ? appearCurve.Evaluate(_appearT) : 0f;
    } else {
      // A disappear ends when the ring timer drops below zero, so a fully appeared ring vanishes
      // after ringAppearTime (0.3 s by default) whatever disappearTime is.
      if (_circleAmountT > 0f) {
        _circleAmountT -= Time.deltaTime / ringAppearTime;
        if (_circleAmountT < 0f) {
          Disable();
          return;
        }
      }
      _disappearT += Time.deltaTime / disappearTime;
      _appearT = Mathf.Max(_appearT - Time.deltaTime / appearTime, 0f);
      _disappearT = Mathf.Clamp01(_disappearT);
      scale = _disappearT > 0f ? disappearCurve.Evaluate(_disappearT) : 0f;
    }
		
    Vector3 guiScale = Vector3.LerpUnclamped(Vector3.zero, _endScale, scale);
    transform.localScale = guiScale;

    // The offset wraps within [0, 1), giving one full scroll every uvOffsetTime seconds (3 s by
    // default). Reading .material gives this renderer its own material instance.
    _uvOffset = (_uvOffset + Time.deltaTime / uvOffsetTime) % 1f;
    circularMesh.ccMeshRenderer.material.SetTextureOffset(_texID, new Vector2(-_uvOffset, 0f));
  }

  /// <summary>
  /// Each call refreshes the last interaction time, even when the ring is already shown. The scale
  /// is zeroed before the first Update, so the ring does not show at full size for a frame.
  /// </summary>
  public void Appear() {
    _guiState = SelectionGuiState.Appear;
    _lastTimeInteracted = Time.time;
    if (!_enabled) {
      transform.localScale = Vector3.zero;
      circularMesh.ccMeshRenderer.enabled = true;
      _appearT = 0f;
      _disappearT = 0f;
      _enabled = true;
    }
  }

  /// <summary>
  /// Only the state changes here; the timers continue from their current values.
  /// </summary>
  public void Disappear() {
    _guiState = SelectionGuiState.Disappear;
  }

  public void SetPosition(Vector3 position) {
    transform.position = position;
  }

  private void Disable() {
    _guiState = SelectionGuiState.None;
    circularMesh.ccMeshRenderer.enabled = false;
    _circleAmountT = 0f;
    _disappearT = 0f;
    _appearT = 0f;
    _enabled = false;
  }

  public bool IsEnabled() {
    return _enabled;
  }
  
  public float GetLastTimeInteracted() {
    return _lastTimeInteracted;
  }
}
