/*
 * Lays hose segments along a spline, keeps each one stretched and aimed at the next every frame,
 * and runs a bulge that travels down the hose. Setup must build the segments before caching
 * renderers under the pivot's parent, so that the new segments are included. AnimateBulge starts a
 * timer that Tick advances, mapping a curve value to a point for the material.
 */
using UnityEngine;
using PlaygroundSplines;

public class FoodShaperHose : MasterBehaviour
{
  public class HoseSegment
  {
    public Rigidbody2D rigidbody;
    public Transform middle;
    public Transform end;
    public Transform transform;
    public float rescaleFactor;
    public HoseSegment child;

    /// <summary>
    /// Places end at this node and middle halfway to the child; the extra 90° about x makes local
    /// y, the stretched axis, point at the child. Without a child nothing moves.
    /// </summary>
    public void Update()
    {
      if (child != null)
      {
        var pos = transform.position;
        var childPos = child.transform.position;
        var rot = Quaternion.LookRotation(childPos - pos, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.right);
        middle.SetPositionAndRotation(Vector3.Lerp(pos, childPos, 0.5f), rot);
        end.SetPositionAndRotation(pos, rot);

        var dist = Vector3.Distance(pos, childPos);
        var scale = middle.localScale;
        scale.y = dist * rescaleFactor;
        middle.localScale = scale;
      }
    }

    public void SetChild(HoseSegment chainUnit)
    {
      if (chainUnit != null)
      {
        child = chainUnit;
        // A middle y-scale of 0.5 over a distance of 0.1 gives 5, so a later gap of 0.12 scales it
        // to 0.6. A null argument leaves the factor 0.
        rescaleFactor = middle.localScale.y / Vector3.Distance(child.transform.position, transform.position);
      }
    }
  }

  [Header("References")]
  public Transform hosePivot;
  public PlaygroundSpline path;

  [Header("Configuration")]
  public float segmentLength = 0.1f;
  public AnimationCurve bulgeAnimationCurve;

  HoseSegment[] _hoseSegments;

  MaterialCache _materialCache;

  Vector3 _suctionPos;
  float _suctionPosAnimationTime = -1f;

  float _suctionPosAnimationDuration;

  public float bulgeSizeFactor = 1f;

  public override void Setup()
  {
    SetupSegments();
    _materialCache = new MaterialCache();
    _materialCache.CacheRenderers(hosePivot.parent);

    _materialCache.SetFloat("_DeformStrength", _materialCache.GetFloat("_DeformStrength") * bulgeSizeFactor);

    _suctionPosAnimationDuration = bulgeAnimationCurve.Duration();
  }

  public void SetupSegments()
  {
    var prefabSegment = hosePivot.GetChild(0);
    var tempSegment = prefabSegment;

    // The first pass reuses the existing first child and later passes instantiate copies; the
    // inner loop steps t by 0.01, summing chord lengths, until about segmentLength of arc is
    // covered or the spline ends.
    for (float t = 0f; t < 1f;)
    {
      var point = path.GetPoint(t);
      var rot = Quaternion.LookRotation(path.GetDirection(t, false), Vector3.up) * Quaternion.AngleAxis(90f, Vector3.right);

      if (tempSegment == null)
      {
        tempSegment = Instantiate(prefabSegment, point, rot, prefabSegment.parent);
      }
      else
      {
        tempSegment.transform.SetPositionAndRotation(point, rot);
      }

      tempSegment = null;

      for (var distance = 0f; distance < segmentLength && t < 1f;)
      {
        t += 0.01f;

        var point2 = path.GetPoint(t);
        distance += Vector3.Distance(point, point2);

        point = point2;
      }
    }

    _hoseSegments = new HoseSegment[hosePivot.childCount];

    // Built back to front so each node's next neighbour already exists; each child must hold
    // middle at index 0 and end at index 1.
    for (var i = hosePivot.childCount - 1; i >= 0; i--)
    {
      var child = hosePivot.GetChild(i);

      var childChain = i < hosePivot.childCount - 1 ? _hoseSegments[i + 1] : null;
      var chain = new HoseSegment { transform = child, end = child.GetChild(1), middle = child.GetChild(0) };
      chain.SetChild(childChain);

      _hoseSegments[i] = chain;
    }
  }

  public void AnimateBulge()
  {
    // -1 means idle, so a running bulge is not restarted.
    if (_suctionPosAnimationTime < 0)
    {
      _suctionPosAnimationTime = 0f;
    }
  }

  public override void Tick()
  {
    for (var i = 0; i < _hoseSegments.Length; i++)
    {
      _hoseSegments[i].Update();
    }

    if (_suctionPosAnimationTime >= 0)
    {
      _suctionPosAnimationTime += Time.deltaTime;
      _materialCache.SetVector("_DeformPosition", GetSuctionPosition(bulgeAnimationCurve.Evaluate(_suctionPosAnimationTime)));

      if (_suctionPosAnimationTime > _suctionPosAnimationDuration)
      {
        _suctionPosAnimationTime = -1;
      }
    }
  }

  Vector3 GetSuctionPosition(float time)
  {
    var count = _hoseSegments.Length;
    // With 10 segments, time 0.37 picks index 3 and scaledTime 0.7 toward the next segment's end;
    // the last segment aims one unit along its up axis, and Lerp clamps times outside 0 to 1.
    var normalizedIndex = Utils.Clamp(Mathf.FloorToInt(count * time), 0, count - 1);
    var index = 0;

    index = normalizedIndex;

    var indexTime = 1f / count;
    var normalizedTime = normalizedIndex * indexTime;
    var scaledTime = (time - normalizedTime) / indexTime;

    var hoseSegment = _hoseSegments[index];
    var hoseSegmentPos = hoseSegment.end.position;
    var hoseSegmentChildPos = hoseSegment.child == null ? hoseSegmentPos + hoseSegment.transform.up : hoseSegment.child.end.position;
    return Vector3.Lerp(hoseSegmentPos, hoseSegmentChildPos, scaledTime);
  }
}
