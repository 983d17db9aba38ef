/*
 * Lets a user draw a shape by dragging on a canvas and shows the stroke in a line renderer with a
 * 300-position buffer. Touch updates trail a smoothed pen that adds points, and touch end either
 * hands them to the shaper tool or restores the previous outline.
 */
using UnityEngine;

public class ShapeCanvas : ShapeToolGUI
{
  [Header("References")]
  ShaperTool _shapeTool;

  [Header("Rendering")]
  public LineRenderer lineRenderer;

  Bounds _touchBounds;
  STTouch _touch;

  Vector3[] _prevPoints = new Vector3[BUFFER_SIZE];
  Vector3[] _points = new Vector3[BUFFER_SIZE];
  const int BUFFER_SIZE = 300;
  bool _copyPrevPoints = false;

  int _pointsCount = 0;
  Vector3 _lastAddedPoint;

  Vector3 _touchPosition;
  Vector3 _touchVelocity;

  Plane _canvasPlane;

  public override void Setup()
  {
    base.Setup();

    _touchBounds = touchCollider.bounds;
    _canvasPlane = new Plane(transform.forward, transform.position);
    lineRenderer.positionCount = _points.Length;
  }

  public override void LateSetup()
  {
    base.LateSetup();

    _shapeTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
  }

  public override void Tick()
  {
    base.Tick();
  }

  public void SetShape(Shape shape)
  {
    // Shape verts must number 1 to 300; the rest of the buffer repeats the last vertex so unused
    // line positions collapse onto it.
    System.Array.Copy(shape.verts, _points, shape.verts.Length);
    var lastShapePoint = _points[shape.verts.Length - 1];

    for (int i = shape.verts.Length; i < _points.Length; i++)
    {
      _points[i] = lastShapePoint;
    }

    lineRenderer.SetPositions(_points);

    _copyPrevPoints = true;
  }

  public override void OnTouchStart(STTouch touch)
  {
    // Saves the current outline as the fallback for a stroke that ends too short; after such a
    // restore the flag is off, so the older fallback is kept.
    if (_copyPrevPoints)
    {
      System.Array.Copy(_points, _prevPoints, BUFFER_SIZE);
    }

    var startPos = TouchToWorld(touch);
    var localPos = lineRenderer.transform.InverseTransformPoint(startPos);

    for (int i = 0; i < _points.Length; i++)
    {
      _points[i] = localPos;
      lineRenderer.SetPosition(i, localPos);
    }

    _pointsCount = 1;

    _lastAddedPoint = startPos;
    _touchVelocity = Vector3.zero;
    _touchPosition = startPos;
  }

  public override void OnTouchUpdate(STTouch touch)
  {
    var worldPos = TouchToWorld(touch);

    float dragForce = 5f;
    float dragFriction = 100f;
    float maxVelocity = 50f;
    float minAddPointDistance = 0.05f;

    float distance;
    float timeStep = 1f / 60f;

    int maxIterations = 20;
    int iterations = 0;

    do
    {
      // With these constants friction wipes all velocity each 1/60 step (min(1, 100/60) = 1), so
      // each step moves 5/60 of the gap: a gap of 1.2 moves 0.1. Up to 20 steps run per update,
      // stopping within 0.02.
      var diffPos = worldPos - _touchPosition;

      // Friction:
      _touchVelocity -= _touchVelocity * Mathf.Min(1f, timeStep * dragFriction);
      // Steer towards diff position:
      _touchVelocity += diffPos * dragForce;
      // Clamp velocity:
      _touchVelocity = Vector3.ClampMagnitude(_touchVelocity, maxVelocity);
      // Move towards touch:
      _touchPosition += _touchVelocity * timeStep;

      // Resamples the smoothed path to points just over 0.05 apart.
      if (Vector3.Distance(_lastAddedPoint, _touchPosition) > minAddPointDistance)
      {
        AddPoint(_touchPosition);
      }

      distance = Vector3.Distance(_touchPosition, worldPos);
      iterations++;
    }
    while (distance > 0.02f && iterations < maxIterations);
  }

  void AddPoint(Vector3 position)
  {
    if (_pointsCount < _points.Length)
    {
      _points[_pointsCount] = lineRenderer.transform.InverseTransformPoint(position);
      lineRenderer.SetPosition(_pointsCount, _points[_pointsCount]);
      _pointsCount++;

      _lastAddedPoint = position;
    }
  }

  public override void OnTouchEnd(STTouch touch)
  {
    // Three or fewer points count as a tap; the z of each local point is dropped for the shape.
    if (_pointsCount > 3)
    {
      _copyPrevPoints = true;
      // Set Shape:
      Vector2[] finalPoints = new Vector2[_pointsCount];
      for (int i = 0; i < finalPoints.Length; i++)
      {
        finalPoints[i] = _points[i];
      }

      _shapeTool.SetShapePoints(finalPoints, null);
    }
    else
    {
      // Restore Shape:
      _copyPrevPoints = false;
      lineRenderer.SetPositions(_prevPoints);
    }
  }

  Vector3 TouchToWorld(STTouch touch)
  {
    // The ray's hit on the canvas plane is pulled onto the touch collider, so strokes stay within
    // it.
    return touchCollider.ClosestPoint(_canvasPlane.IntersectRay(touch.ToRay()));
  }

  public override bool IsInterestedInTouch(STTouch touch)
  {
    return _touchBounds.IntersectRay(touch.ToRay());
  }
}
