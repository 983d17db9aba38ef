/*
 * Drives a world-space rotation widget for a piece of food. It has a disc at the touch point with
 * a line growing toward the food-centred GUI, a back mesh that fades in, and a separate rotation
 * button placed beside the food. Two independent state machines, one for the food GUI and one for
 * the button, each run None, Appear and Disappear. Update advances them every frame through timers
 * shaped by animation curves. Callers feed positions through SetFoodPosition and SetTouchPosition
 * and then switch states; Appear sends the rotation button away, and Disappear by default brings
 * it back.
 */
using UnityEngine;

public class RotationGUI : MonoBehaviour {

  [Header("References")]
  public CircularMesh rotationButtonMesh;
  public Renderer rotationButtonArrowRenderer;
  public CircularMesh backMesh;
  public CircularMesh touchPositionDiscMesh;
  private LineGUI _touchPositionLine;

  private Camera _mainCam;
  private AudioHubRestaurant.Presentation _audio;

  [Header("Settings")]
  public float appearTime = 0.5f;
  public float disappearTime = 0.3f;
  public float lineAppearTime = 0.25f;
  public AnimationCurve appearCurve;
  public AnimationCurve disappearCurve;
  public AnimationCurve rotationButtonChangePosCurve;

  [Header("Vars")]
  private float _appearT;
  private float _disappearT;
  private float _appearRotationButtonT;
  private float _disappearRotationButtonT;
  private float _lineLerpT;

  /// <summary>
  /// -1 means no position-change bump is running. SetFoodPosition sets it to 0 to start one, and
  /// Update returns it to -1 once it passes 1.
  /// </summary>
  private float _rotationButtonChangePosT = -1f;
  private float _rotationButtonChangePosDuration;

  private RotationGuiState _guiState;
  private RotationGuiState _guiRotationButtonState;
  private Vector3 _endScaleFoodGui;
  private Vector3 _endScaleTouchGui;
  private Vector3 _endScaleRotationButtonGui;
  private Vector3 _rotationButtonTargetLocalPos;

  private Vector3 _foodPos;
  private Vector3 _touchPos;
  private Vector3 _touchLineLerpEndPos;
  private bool _enabled;
  private bool _rotationButtonEnabled;
  private int _alphaID;

  private enum RotationGuiState {
    None,
    Appear,
    Disappear
  }

  private void Awake() {
    _mainCam = Camera.main;
    _alphaID = Shader.PropertyToID("_Alpha");
    // The authored local scales are captured as the full-size targets before Disable and
    // DisableRotationButton hide everything, so every later scale is a fraction of the scene
    // setup.
    _endScaleFoodGui = transform.localScale;
    _endScaleTouchGui = touchPositionDiscMesh.transform.localScale;
    _endScaleRotationButtonGui = rotationButtonMesh.transform.localScale;
    _touchPositionLine = new LineGUI(touchPositionDiscMesh.material, null);
    // The value returned by Duration() sets how many seconds the position-change bump lasts;
    // Update divides by it so the bump timer runs from 0 to 1.
    _rotationButtonChangePosDuration = rotationButtonChangePosCurve.Duration();
    Disable();
    DisableRotationButton();
  }

  private void Start() {
    _audio = AudioHub.restaurant.presentation;
  }

  private void Update() {
    float rotationButtonScaleProgress = 0f;
    if (_guiRotationButtonState == RotationGuiState.None) {
      if (_rotationButtonEnabled) {
        DisableRotationButton();
      }
    } else if (_guiRotationButtonState == RotationGuiState.Appear) {
      // AppearRotationButton starts this timer at -1. With appearTime 0.5 it takes 0.5 s just to
      // reach 0, and the button stays at zero scale during that delay before growing over the next
      // 0.5 s.
      _appearRotationButtonT += Time.deltaTime / appearTime;
      
      if (_appearRotationButtonT > 1f) {
        _appearRotationButtonT = 1f;
      }
      _disappearRotationButtonT = Mathf.Max(_disappearRotationButtonT - Time.deltaTime / disappearTime, 0f);
      
      float changePosProgress = 0f;
      // The bump started by SetFoodPosition is added on top of the appear curve, so a change of
      // side shifts the scale by the curve's value for one curve duration.
      if (_rotationButtonChangePosT >= 0f) {
        _rotationButtonChangePosT += Time.deltaTime / _rotationButtonChangePosDuration;
        changePosProgress = rotationButtonChangePosCurve.Evaluate(_rotationButtonChangePosT);
        if (_rotationButtonChangePosT > 1f) {
          _rotationButtonChangePosT = -1f;
        }
      }
      
      rotationButtonScaleProgress = _appearRotationButtonT > 0f ? appearCurve.Evaluate(_appearRotationButtonT) + changePosProgress : 0f;
    } else {
      _disappearRotationButtonT += Time.deltaTime / disappearTime;
      _appearRotationButtonT = Mathf.Max(_appearRotationButtonT - Time.deltaTime / _appearRotationButtonT, 0f);
      rotationButtonScaleProgress = _disappearRotationButtonT > 0f ? disappearCurve.Evaluate(_disappearRotationButtonT) : 0f;
      if (_disappearRotationButtonT > 1f) {
        _disappearRotationButtonT = 1f;
        DisableRotationButton();
      }
    }

    // Scale is written only while the button is enabled; a disabled button keeps its last scale
    // and is hidden through its renderers instead.
    if (_rotationButtonEnabled) {
      Vector3 scale = Vector3.LerpUnclamped(Vector3.zero, _endScaleRotationButtonGui, rotationButtonScaleProgress);
      rotationButtonMesh.transform.localScale = scale;
    }
    
    float foodGuiScaleProgress = 0f;
    if (_guiState == RotationGuiState.None) {
      if (_enabled) {
        Disable();
      }
      // Returning here skips the disc, line, alpha and position updates while the food GUI is off.
      return;
    } else if (_guiState == RotationGuiState.Appear) {
      _appearT += Time.deltaTime / appearTime;
      _lineLerpT += Time.deltaTime / lineAppearTime;
      _appearT = Mathf.Clamp01(_appearT);
      _lineLerpT = Mathf.Clamp01(_lineLerpT);
      _disappearT = Mathf.Max(_disappearT - Time.deltaTime / disappearTime, 0f);
      foodGuiScaleProgress = _appearT > 0f ? appearCurve.Evaluate(_appearT) : 0f;
    } else {
      _disappearT += Time.deltaTime / disappearTime;
      _appearT = Mathf.Max(_appearT - Time.deltaTime / disappearTime, 0f);
      _lineLerpT = Mathf.Max(_lineLerpT - Time.deltaTime / lineAppearTime, 0f);
      foodGuiScaleProgress = _disappearT > 0f ? disappearCurve.Evaluate(_disappearT) : 0f;
      if (_disappearT > 1f) {
        _disappearT = 1f;
        Disable();
      }
    }

    // The line end travels from the touch point toward the GUI's position as _lineLerpT rises over
    // lineAppearTime; at 0.5 it sits half-way, and 0.08 × _lineLerpT is passed along with it.
    _touchLineLerpEndPos = Vector3.Lerp(_touchPos, transform.position, _lineLerpT);
    Vector3 touchScale = Vector3.LerpUnclamped(Vector3.zero, _endScaleTouchGui, foodGuiScaleProgress);
    touchPositionDiscMesh.transform.localScale = touchScale;
    touchPositionDiscMesh.transform.position = _touchPos;
    _touchPositionLine.UpdateLine(_touchPos, _touchLineLerpEndPos, 0.08f * _lineLerpT, 0f, 0f);
    // The alpha follows the linear _appearT, not the curve; because sharedMaterial is set, every
    // renderer using that material fades with it.
    backMesh.ccMeshRenderer.sharedMaterial.SetFloat(_alphaID, _appearT);
    // The GUI snaps to the food position after the line end was computed from the position it had
    // before this frame.
    transform.position = _foodPos;
  }
  
  /// <summary>
  /// The grow restarts only when the button was off. Calling this while the button is enabled just
  /// switches the state back to Appear, and the timers continue from where they are.
  /// </summary>
  public void AppearRotationButton() {
    _guiRotationButtonState = RotationGuiState.Appear;
    if (!_rotationButtonEnabled) {
      rotationButtonMesh.ccMeshRenderer.enabled = true;
      rotationButtonArrowRenderer.enabled = true;
      _appearRotationButtonT = -1f;
      _disappearRotationButtonT = 0f;
      _rotationButtonEnabled = true;
    }
  }

  public void DisappearRotationButton() {
    _guiRotationButtonState = RotationGuiState.Disappear;
    // Mirroring the appear progress lets an interrupted grow shrink from its current point: appear
    // 0.3 gives disappear 0.7. If the button was never shown, appear is -1, disappear becomes 2,
    // and the next Update disables it at once.
    _disappearRotationButtonT = 1f - _appearRotationButtonT;
  }

  public void DisableRotationButton() {
    _guiRotationButtonState = RotationGuiState.None;
    rotationButtonMesh.ccMeshRenderer.enabled = false;
    rotationButtonArrowRenderer.enabled = false;
    _appearRotationButtonT = -1f;
    _disappearRotationButtonT = 0f;
    _rotationButtonEnabled = false;
  }

  /// <summary>
  /// Renderers are enabled, timers are reset and the appear sound plays only on the first call
  /// after Disable; repeated calls just keep the Appear state. The rotation button is always sent
  /// to its disappear state.
  /// </summary>
  public void Appear() {
    _guiState = RotationGuiState.Appear;
    if (!_enabled) {
      touchPositionDiscMesh.ccMeshRenderer.enabled = true;
      backMesh.ccMeshRenderer.enabled = true;
      _touchPositionLine.EnableRenderer(true, true);
      _appearT = 0f;
      _disappearT = 0f;
      _enabled = true;
      AudioManager.PlayEffect(_audio.guiRotationAppear, _foodPos);
    }
    DisappearRotationButton();
  }

  /// <summary>
  /// The sound plays only when leaving Appear, so repeated calls stay silent. _disappearT = 1 -
  /// _appearT resumes from the mirrored point, so _appearT 0.4 starts the shrink at 0.6.
  /// </summary>
  public void Disappear(bool appearRotationButton = true) {
    if (_guiState == RotationGuiState.Appear) {
      AudioManager.PlayEffect(_audio.guiRotationDisappear, _foodPos);
    }
    _guiState = RotationGuiState.Disappear;
    _disappearT = 1f - _appearT;
    if (appearRotationButton) {
      AppearRotationButton();
    }
  }

  /// <summary>
  /// Besides hiding the renderers, this also cancels any running position-change bump.
  /// </summary>
  public void Disable() {
    _guiState = RotationGuiState.None;
    touchPositionDiscMesh.ccMeshRenderer.enabled = false;
    backMesh.ccMeshRenderer.enabled = false;
    _touchPositionLine.EnableRenderer(false, false);
    _enabled = false;
    _disappearT = 0f;
    _appearT = 0f;
    _rotationButtonChangePosT = -1f;
  }

  /// <summary>
  /// The button goes on the side of the food away from the near screen edge. Viewport x below 0.4
  /// puts it 0.3 to the left, otherwise 0.3 to the right; viewport y above 0.78 puts it 0.3 below,
  /// otherwise above. Food at viewport (0.2, 0.9) gives (-0.3, -0.3).
  /// </summary>
  public void SetFoodPosition(Vector3 position) {
    _foodPos = position;
    Vector3 foodPosVP = _mainCam.WorldToViewportPoint(_foodPos);

    Vector2 padding = new Vector2(0.4f, 0.22f);
    float offset = 0.3f;
    Vector3 dispPos = Vector3.zero;
    if (foodPosVP.x < padding.x) {
      dispPos.x = -offset;
    }
    else {
      dispPos.x = offset;
    }

    if (foodPosVP.y > (1f - padding.y)) {
      dispPos.y = -offset;
    }
    else {
      dispPos.y = offset;
    }

    // A change of side starts the scale bump that Update plays while the button is appearing.
    if (!dispPos.Approximately(_rotationButtonTargetLocalPos)) {
      _rotationButtonChangePosT = 0f;
    }

    _rotationButtonTargetLocalPos = dispPos;
    rotationButtonMesh.transform.position = _foodPos + _rotationButtonTargetLocalPos;
  }

  public void SetTouchPosition(STTouch touch) {
    // The touch is projected at depth 3; Update places the disc there and starts the line from it.
    _touchPos = touch.ScreenPositionAtDepth(3f);
  }
}
