/*
 * Shows left and right corner arrow buttons that move the player between stations.
 * StationNavigationCornerButtons listens to the station manager's select and transition events and
 * decides which arrows show and which arrow graphic each uses. It also owns the touch: it grabs a
 * pressing touch that hits an arrow, tracks it in Tick, and navigates when the touch is released
 * over the button. RoomArrowButton plays named animation clips and sounds and fades its material
 * colour with a coroutine. It swaps its arrow graphic by shrinking the current child and growing
 * the one matching the requested type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomArrowButton : UiButton {
  [Header("Sounds")] 
  public SAEffect inSound;
  public SAEffect outSound;
  public SAEffect pressSound;
  public SAEffect appearSound;
  
  [Header("Configuration")]
  public float pan;
  public Color onColor;
  
  /// <summary>
  /// Read lazily, so the colour present at the first read is kept as the default; Setup reads it
  /// before any tint from ChangeColor is applied.
  /// </summary>
  private Color defaultColor {
    get {
      if (!_setDefaultColor) {
        _setDefaultColor = true;
        _defaultColor = ccRenderer.material.color;
      }

      return _defaultColor;
    }
  }

  private bool _setDefaultColor;
  private Color _defaultColor;
  
  private string _playingAnimation;

  /// <summary>
  /// The arrow swap curves come from the game's shared curve hub; Tick evaluates them in seconds
  /// against these cached durations.
  /// </summary>
  public override void Setup() {
    base.Setup();
    ccRenderer.material.color = defaultColor;
    _disappearCurve = RootBehaviour<Game>.Instance.animationCurveHub.gui.cornerArrowDisappearCurve;
    _appearCurve = RootBehaviour<Game>.Instance.animationCurveHub.gui.cornerArrowAppearCurve;
    _changeArrowDisappearAnimationDuration = _disappearCurve.Duration();
    _changeArrowAppearAnimationDuration = _appearCurve.Duration();
  }

  /// <summary>
  /// The base is always called without animation. This class plays the Enter clip itself, and when
  /// skipping it jumps that clip to its end instead of playing the appear sound.
  /// </summary>
  public override void Show(bool skipAnimation) {
    base.Show(false);
    ccRenderer.material.color = defaultColor;
    Play("Enter");
    if (skipAnimation) {
      SkipAnimation();
    } else {
      AudioManager.PlayEffect(appearSound, pan);
    }
  }

  public override void Hide(bool skipAnimation) {
    base.Hide(false);
    ccRenderer.material.color = defaultColor;
    CrossFade("Exit");
    if (skipAnimation) {
      SkipAnimation();
    }
  }

  /// <summary>
  /// The parameters are ignored, and the base always receives true, true. The colour fades to
  /// onColor in 0.1 s.
  /// </summary>
  public override void Press(bool playAnimation = false, bool activate = true) {
    base.Press(true, true);
    CrossFade("PressDown");
    // A coroutine started by name can be stopped by name, so each fade stops the previous one
    // first. _colorLerpDuration is set in between because the running coroutine reads it every
    // frame.
    StopCoroutine("ChangeColor");
    _colorLerpDuration = 0.1f;
    StartCoroutine("ChangeColor", onColor);
    AudioManager.PlayEffect(inSound, pan);
  }

  /// <summary>
  /// Replays the last clip started through Play or CrossFade and sets its normalized time to 1, so
  /// the clip shows its final pose immediately.
  /// </summary>
  public void SkipAnimation() {
    ccAnimation.Play(_playingAnimation);
    AnimationState animationState = ccAnimation[_playingAnimation];
    animationState.normalizedTime = 1f;
  }

  /// <summary>
  /// The button is marked invisible after a confirmed press; StationNavigationCornerButtons sets
  /// visible back to true right after calling this.
  /// </summary>
  public override void Release(bool playAnimation = true) {
    base.Release(true);
    visible = false;
    CrossFade("ConfirmPress");
    StopCoroutine("ChangeColor");
    _colorLerpDuration = 0.4f;
    StartCoroutine("ChangeColor", defaultColor);
    AudioManager.PlayEffect(pressSound, pan);
  }

  /// <summary>
  /// The Release clip plays only if the finger was still on the button; the colour always fades
  /// back to the default over 0.4 s.
  /// </summary>
  public override void ReleaseOutside(bool playAnimation = true) {
    base.ReleaseOutside(playAnimation);
    if (onButton) {
      CrossFade("Release");
    }

    StopCoroutine("ChangeColor");
    _colorLerpDuration = 0.4f;
    StartCoroutine("ChangeColor", defaultColor);
  }

  public override void OnIn() {
    base.OnIn();
    CrossFade("PressDown");
    StopCoroutine("ChangeColor");
    _colorLerpDuration = 0.1f;
    StartCoroutine("ChangeColor", onColor);
    AudioManager.PlayEffect(inSound, pan);
  }

  public override void OnOut() {
    base.OnOut();
    CrossFade("Release");
    StopCoroutine("ChangeColor");
    _colorLerpDuration = 0.1f;
    StartCoroutine("ChangeColor", defaultColor);
    AudioManager.PlayEffect(outSound, pan);
  }

  private void Play(string animation) {
    _playingAnimation = animation;
    ccAnimation.Play(animation);
  }

  private void CrossFade(string animation) {
    _playingAnimation = animation;
    ccAnimation.CrossFade(animation, 0.05f);
  }

  private float _colorLerpDuration = 0.2f;
  /// <summary>
  /// Each frame lerps from the current colour toward the target by SmoothStep(t), so the approach
  /// eases in. On the last pass t is above 1, where SmoothStep clamps to 1, so the colour lands
  /// exactly on the target. With 0.1 s at 60 fps this takes about 6 to 7 frames.
  /// </summary>
  private IEnumerator ChangeColor(Color targetColor) {
    float t = 0f;
    while (t <= 1f) {
      t += Time.deltaTime / _colorLerpDuration;
      ccRenderer.material.color = Color.Lerp(ccRenderer.material.color, targetColor, Mathf.SmoothStep(0f, 1f, t));
      yield return null;
    }
  }

  /// <summary>
  /// Pairs one arrow child transform with the navigation type it represents.
  /// </summary>
  [System.Serializable]
  public class ButtonType {
    public Transform transform;
    public StationNavigationButtonType buttonType;
  }
  [Header("Buttons")]
  public ButtonType[] buttons; 
  private float _changeArrowDisappearAnimationTime = -1f;
  private float _changeArrowAppearAnimationTime = -1f;
  private float _changeArrowDisappearAnimationDuration;
  private float _changeArrowAppearAnimationDuration;
  private Vector3 _changeArrowScaleStart;
  private Vector3 _changeArrowScaleTarget;
  private AnimationCurve _disappearCurve;
  private AnimationCurve _appearCurve;

  private StationNavigationButtonType _targetArrowType;
  /// <summary>
  /// Index into buttons of the arrow currently shown; it changes only at the midpoint of a swap in
  /// Tick.
  /// </summary>
  private int _currentArrowIndex;
  
  /// <summary>
  /// The check compares against the arrow now active, so a mid-swap call with the outgoing type
  /// changes nothing and the swap carries on to the earlier target. Any other change restarts the
  /// shrink from the current scale, which may already be partly shrunk.
  /// </summary>
  public void SetArrowType(StationNavigationButtonType buttonType) {
    ButtonType cButtonType = buttons[_currentArrowIndex];
    if (cButtonType.buttonType != buttonType) {
      _targetArrowType = buttonType;
      _changeArrowScaleStart = cButtonType.transform.localScale;
      _changeArrowScaleTarget = Vector3.zero;
      _changeArrowAppearAnimationTime = -1;
      _changeArrowDisappearAnimationTime = 0f;
    }
  }

  public override void Tick() {
    base.Tick();
    
    // The -1 sentinels make a two-phase swap: first the current arrow shrinks along the disappear
    // curve, then the new one grows along the appear curve. Times are raw seconds on each curve's
    // timeline.
    if (_changeArrowDisappearAnimationTime >= 0f) {
      _changeArrowDisappearAnimationTime += Game.deltaTime;
      buttons[_currentArrowIndex].transform.localScale =
        Vector3.LerpUnclamped(_changeArrowScaleStart, _changeArrowScaleTarget, _disappearCurve.Evaluate(_changeArrowDisappearAnimationTime));
      if (_changeArrowDisappearAnimationTime > _changeArrowDisappearAnimationDuration) {
        _changeArrowAppearAnimationTime = 0f;
        _changeArrowDisappearAnimationTime = -1f;
        buttons[_currentArrowIndex].transform.gameObject.SetActive(false);
        // The loop does not stop at the first hit, so the last entry with the target type wins; if
        // no entry matches, the same arrow is reactivated.
        for (int i = 0; i < buttons.Length; i++) {
          if (buttons[i].buttonType == _targetArrowType) {
            _currentArrowIndex = i;
          }
        }
        buttons[_currentArrowIndex].transform.gameObject.SetActive(true);
        _changeArrowScaleStart = Vector3.zero;
        // The new arrow grows to Vector3.one, not to the scale the old arrow started from.
        _changeArrowScaleTarget = Vector3.one;
      }
    } else if (_changeArrowAppearAnimationTime >= 0f) {
      _changeArrowAppearAnimationTime += Game.deltaTime;
      buttons[_currentArrowIndex].transform.localScale =
        Vector3.LerpUnclamped(_changeArrowScaleStart, _changeArrowScaleTarget, _appearCurve.Evaluate(_changeArrowAppearAnimationTime));
      if (_changeArrowAppearAnimationTime > _changeArrowAppearAnimationDuration) {
        _changeArrowAppearAnimationTime = -1f;
      }
    }
  }
}

public class StationNavigationCornerButtons : StationNavigationGUI {
  public RoomArrowButton leftButton;
  public RoomArrowButton rightButton;
    
  private StationManager _stationManager;
  private Camera _guiCamera;
  private RoomArrowButton _touchedButton;
  private STTouch _grabbedTouch;
  private bool _stationHasLeftButton;
  private bool _stationHasRightButton;
  private StationNavigationButtonType _leftButtonType;
  private StationNavigationButtonType _rightButtonType;
  private float _leftStationInteractionTimer;
  private float _rightStationInteractionTimer;
  private float _stationSelectTimer = -1f;

  /// <summary>
  /// Disabling hides both arrows without animation, drops any pending deferred selection and stops
  /// receiving touches; enabling registers OnTouch at GUI priority.
  /// </summary>
  public override void SetEnabled(bool enabled) {
    base.SetEnabled(enabled);
    if (!enabled) {
      leftButton.Hide(true);
      rightButton.Hide(true);
      _stationSelectTimer = -1f;
      SingleBehaviour<SimplyTouch>.Instance.RemoveTouchDelegate(OnTouch);
    } else {
      SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.GUI);
    }
  }

  /// <summary>
  /// The passed list is ignored, and SimplyTouch is asked for a touch in the Press state. The touch
  /// is marked used only when an arrow claims it, and no new touch is examined while one is held.
  /// </summary>
  private void OnTouch(List<STTouch> touches) {
    if (_grabbedTouch == null) {
      STTouch touch = SimplyTouch.FilterTouch(STTouchState.Press);
      if (touch != null && IsInterestedInTouch(touch)) {
        touch.Used = true;
      }
    }
  }

  public override void Setup() {
    base.Setup();
    _stationManager = RootBehaviour<Game>.Instance.stationManager;
    _guiCamera = RootBehaviour<Game>.Instance.cameraManager.guiCamera;
    _stationManager.onStationSelect += OnStationSelect;
    _stationManager.onStationTransition += OnStationTransition;
  }

  public override void Tick() {
    base.Tick();
    if (_stationManager.IsExitingRestaurant()) {
      return;
    }
    // These count down from the values set in OnStationSelect; once a timer is at or below zero,
    // IsInterestedInTouch accepts that side again.
    _leftStationInteractionTimer -= Time.deltaTime;
    _rightStationInteractionTimer -= Time.deltaTime;
    
    // A non-negative timer marks a deferred ApplyStationSelect. OnStationSelect sets it to 0, so
    // the next Tick drives it below 0 and applies the buttons with animation.
    if (_stationSelectTimer >= 0f) {
      _stationSelectTimer -= Time.deltaTime;
      if (_stationSelectTimer < 0f) {
        ApplyStationSelect();
      }
    }
    
    if (_grabbedTouch != null) {
      // On release over the same button the player navigates: left steps the station index by -1
      // and right by +1. A Fridge arrow instead selects the fridge station directly. A release
      // elsewhere only plays the button's release-outside feedback.
      if (_grabbedTouch.State == STTouchState.Release && _touchedButton != null) {
        if (_touchedButton.InterestedInTouch(_grabbedTouch, false, _guiCamera)) {
          StationNavigationButtonType buttons;
          int deltaIndex;
          if (_touchedButton == leftButton) {
            buttons = _stationManager.station.leftNavigationButton;
            deltaIndex = -1;
          } else {
            buttons = _stationManager.station.rightNavigationButton;
            deltaIndex = 1;
          }
          
          if (buttons == StationNavigationButtonType.Fridge) {
            _stationManager.Select(StationType.Fridge);
          } else {
            _stationManager.SelectStationWithDeltaIndex(deltaIndex);
          }
          
          if (_touchedButton != null) {
            _touchedButton.Release();
            _touchedButton.visible = true;
          }
        } else {
          _touchedButton.ReleaseOutside();
        }
        _touchedButton = null;
        _grabbedTouch = null;
      } else {
        // While the touch is held, the button is told each frame whether the finger is still over
        // it.
        _touchedButton.UpdateOnButton(_touchedButton.InterestedInTouch(_grabbedTouch, false, _guiCamera));
      }
    }
  }

  /// <summary>
  /// Fetches the station manager itself when the field is still unset, and does nothing while no
  /// station is current.
  /// </summary>
  private void ApplyStationSelect(bool skipAnimation = false) {
    if (_stationManager == null) {
      _stationManager = RootBehaviour<Game>.Instance.stationManager;
    }
    Station station = _stationManager.station;
    if (station == null) {
      return;
    }
    CheckButton(leftButton, _leftButtonType, skipAnimation);
    CheckButton(rightButton, _rightButtonType, skipAnimation);
    _stationSelectTimer = -1f;
  }

  /// <summary>
  /// Visibility follows the type: None hides the button and any other type shows it. The arrow type
  /// is set only for a shown type, so a hidden button keeps its last arrow.
  /// </summary>
  private void CheckButton(RoomArrowButton button, StationNavigationButtonType buttonType, bool skipAnimation) {
    bool enabled = buttonType != StationNavigationButtonType.None;
    if (enabled && !button.visible) {
      button.Show(skipAnimation);
    } else if (!enabled && button.visible) {
      button.Hide(skipAnimation);
    }

    if (buttonType != StationNavigationButtonType.None) {
      button.SetArrowType(buttonType);
    }
  }

  /// <summary>
  /// Entering food preparation hides both arrows with animation and cancels any deferred selection.
  /// </summary>
  private void OnStationTransition() {
    if (_stationManager.station.type == StationType.FoodPreparation) {
      leftButton.Hide(false);
      rightButton.Hide(false);
      _stationSelectTimer = -1f;
    }
  }

  private void OnStationSelect() {
    _stationSelectTimer = 0f;
    Station station = _stationManager.station;
    _stationHasLeftButton = station.leftNavigationButton != StationNavigationButtonType.None;
    _stationHasRightButton = station.rightNavigationButton != StationNavigationButtonType.None;
    _leftButtonType = station.leftNavigationButton;
    _rightButtonType = station.rightNavigationButton;
    // A Fridge arrow ignores touches for 0.7 s after the selection, while other arrows respond at
    // once.
    _leftStationInteractionTimer = station.leftNavigationButton == StationNavigationButtonType.Fridge ? 0.7f : 0f;
    _rightStationInteractionTimer = station.rightNavigationButton == StationNavigationButtonType.Fridge ? 0.7f : 0f;

    Station currentStation = _stationManager.prevStation;

    // With no previous station, or when the previous station's group shows a back button, the
    // arrows are set at once without animation. Otherwise they wait for the deferred apply in the
    // next Tick.
    if (currentStation == null || currentStation.stationGroup.showBackButton) {
      ApplyStationSelect(true);
      _stationSelectTimer = -1f;
    }
  }

  /// <summary>
  /// Left is tested before right, so when both are hit, left wins. A hit stores the button and the
  /// touch and presses the button; both stay held until Tick sees the release or ForceTouchRelease
  /// runs.
  /// </summary>
  public override bool IsInterestedInTouch(STTouch touch) {
    if (_grabbedTouch == null && !_stationManager.IsExitingRestaurant()) {
      Ray ray = touch.ToRay(_guiCamera);
      if (_stationHasLeftButton && _leftStationInteractionTimer <= 0f && leftButton.InterestedInTouch(touch, true, _guiCamera)) {
        _touchedButton = leftButton;
      } else if (_stationHasRightButton && _rightStationInteractionTimer <= 0f && rightButton.InterestedInTouch(touch, true, _guiCamera)) {
        _touchedButton = rightButton;
      }
      if (_touchedButton != null) {
        _grabbedTouch = touch;
        _touchedButton.Press(true);
        return true;
      }
    }

    return false;
  }

  public override bool SelectStationFromTouch(STTouch touch) {
    return false;
  }

  /// <summary>
  /// Drops the held touch without navigating. If the finger was over the button, the button is
  /// moved out, which fades its colour back and plays the out sound.
  /// </summary>
  public void ForceTouchRelease() {
    if (_touchedButton != null) {
      if (_touchedButton.onButton) {
        _touchedButton.onButton = false;
        _touchedButton.OnOut();
      }
      _touchedButton = null;
    }
    _grabbedTouch = null;
  }

  public bool HasTouch() {
    return _touchedButton != null;
  }
}
