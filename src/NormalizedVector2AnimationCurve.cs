/*
 * Evaluates a 2D point from the x and y curves after remapping input time through timeCurve, and
 * caches the value of timeCurve.Duration() on first request.
 */
using System;
using UnityEngine;

[Serializable]
public class NormalizedVector2AnimationCurve {
  [Header("Animation speed")]
  public AnimationCurve timeCurve;

  [Header("XY")]
  public AnimationCurve x;
  public AnimationCurve y;

  [NonSerialized]
  private float _duration;

  public NormalizedVector2AnimationCurve() {
    // -1 marks the duration as not yet computed.
    _duration = -1.0f;
  }

  public Vector2 Evaluate(float t) {
    t = timeCurve.Evaluate(t);
    return new Vector2(x.Evaluate(t), y.Evaluate(t));
  }

  public Vector3 EvaluateXYX(float t) {
    t = timeCurve.Evaluate(t);
    var x = this.x.Evaluate(t);
    // The x value is repeated as the z component.
    return new Vector3(x, y.Evaluate(t), x);
  }

  private float ComputeDuration() {
    if (_duration == -1.0f) {
      _duration = timeCurve.Duration();
    }
    return _duration;
  }

  public float Duration() {
    return ComputeDuration();
  }
}
