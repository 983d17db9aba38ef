/*
 * Fades a full-screen colored quad drawn after each render of the attached camera. FadeInColor and
 * FadeOutColor stop any running fade and start _Fade, which blends the material color along
 * fadeCurve, then decides whether drawing continues and raises onFinishFading. OnPostRender draws
 * the quad whenever _draw is set, so each color the coroutine writes shows on screen. Awake must
 * run first, since it copies the material so edits never touch the shared asset and sets the
 * static Instance.
 */
using System;
using System.Collections;
using UnityEngine;

public class FadeQuad : MonoBehaviour {

  public static FadeQuad Instance;
  [NonSerialized]
  public static Color lastFadeColor = Color.white;

  public AnimationCurve fadeCurve;
  public Material material;

  private Camera _camera;
  private bool _isFading;

  private float _fadeInDuration = 0.82f;
  private float _fadeOutDuration = 0.82f;
  private bool _draw = true;

  public Utils.OnSomethingDelegate onFinishFading;

  public void Awake() {
    Instance = this;
    material = new Material(material);
    _camera = GetComponent<Camera>();
  }

  // get current color of the fade quad
  public Color GetCurrentColor() {
    return material.color;
  }

  // change quad color at normal blend pace
  // stopDrawAfterFade = this will stop draw screen quad after the fade
  public float FadeOutColor(Color color, bool stopDrawAfterFade = true, bool fromCurrentColor = false) {
    // The fade always starts at the given color; it ends at a transparent copy of the quad's
    // present color if a fade is running, or else of the given color.
    Color fromColor = Color.white;
    if (_isFading) {
      fromColor = GetCurrentColor();
    } else {
      fromColor = color;
    }
    fromColor.a = 0.0f;

    // Stopping first keeps two fades from writing the material color at once.
    StopAllCoroutines();
    StartCoroutine(_Fade(color, fromColor, _fadeOutDuration, stopDrawAfterFade));

    return _fadeOutDuration;
  }

  // fade in screen quad with certain color (usually black)
  // this also enable screen quad draw
  public float FadeInColor(Color color, bool stopDrawAfterFade = false) {
    var from = color;
    // Fading in runs from a transparent copy of the color to the color itself, and only this path
    // records lastFadeColor.
    from.a = 0.0f;

    lastFadeColor = color;
    StopAllCoroutines();
    StartCoroutine(_Fade(from, color, _fadeInDuration, stopDrawAfterFade));

    return _fadeInDuration;
  }

  // set quad color instantly
  public void SetColor(Color color) {
    _draw = true;
    material.color = color;
  }

  public bool IsFading() {
    return _isFading;
  }

  private IEnumerator _Fade(Color from, Color to, float duration, bool stopDrawAfterFade) {
    material.color = from;
    _draw = true;
    _isFading = true;
    // The start color is held for two frame ends before the timed blend begins.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    // fix same value context
    var fromColor = from;
    var toColor = to;
    var d = duration;
    float t = 0.0f;
    while (t < d) {
      float p = fadeCurve.Evaluate(t / d);
      Color fc = Color.Lerp(fromColor, toColor, p);
      material.color = fc;
      yield return null;
      // prevent delta time jump > 2.0 from initial loading
      t += Mathf.Min(Time.deltaTime, 1.0f / 15.0f);
    }
    // The loop exits with t/d below 1, so the exact end color is written here.
    material.color = toColor;

    _draw = !stopDrawAfterFade;
    _isFading = false;

    if (onFinishFading != null) {
      onFinishFading();
    }
  }

  private void OnPostRender() {
    if (_draw) {
      DrawScreenQuad();
    }
  }

  private void DrawScreenQuad() {
    // Vertices are in screen pixels under the pixel matrix, placed just past the near clip plane.
    float offset = _camera.nearClipPlane + 0.01f;
    material.SetPass(0);
    GL.PushMatrix();
    GL.LoadPixelMatrix();
    GL.Viewport(new Rect(0.0f, 0.0f, Screen.width, Screen.height));
    GL.Begin(GL.QUADS);
    GL.Vertex3(0.0f, 0.0f, offset);
    GL.Vertex3(0.0f, Screen.height, offset);
    GL.Vertex3(Screen.width, Screen.height, offset);
    GL.Vertex3(Screen.width, 0.0f, offset);
    GL.End();
    GL.PopMatrix();
  }

}
