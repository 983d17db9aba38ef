/*
 * Simulates a butter pat that melts away: its remaining life drains faster the hotter the fire is,
 * shrinking the graphics, trail and physics body, and disabling them once life runs out. Each Tick
 * also places a 3D pivot at the 2D physics body's position in pan-local space and points the trail
 * material at the pan. Setup records the original scales and trail settings before calling Reset,
 * which restores full life and applies the pose at once.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class FryingPanButter : SubComponent
{
    [Header("References")]
    private FryingPan _pan;
    public Transform butterPivot;
    public Transform graphics;
    public TrailRenderer trail;
    public Rigidbody2D butterPhysics;

    [Header("Configuration")]
    public float lifeTime = 2f;

    private FryingTool _fryingTool;
    private AnimationCurveHub.FryingPan _curves;
    private Vector3 _originalGraphicsScale;
    private float _trailOriginalWidth;
    private Material _trailMaterial;
    private float _lifeTime;
    private int _panPosID;
    private float _originalTime;

    /// <summary>
    /// Local height of the pivot, held fixed while x and z follow the physics body.
    /// </summary>
    private float _originalPosition;

    private Vector3 _physicsOriginalScale;

    public override void Setup()
    {
        base.Setup();

        _pan = master as FryingPan;
        _fryingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.FryingTool) as FryingTool;
        _curves = Game.Instance.animationCurveHub.fryingPan;
        
        _originalGraphicsScale = graphics.localScale;
        _trailOriginalWidth = trail.widthMultiplier;
        _originalTime = trail.time;
        _physicsOriginalScale = butterPhysics.transform.localScale;

        _panPosID = Shader.PropertyToID("_PanPos");
        _trailMaterial = trail.material;
        _originalPosition = butterPivot.localPosition.y;
        Reset();
    }

    public override void Tick()
    {
        // Life drains only while it is positive and the stations are not transitioning. E.g. with
        // lifeTime 2 and a fire curve value of 1, the butter lasts 2 seconds, and after 1 second
        // the scale curve is sampled at 0.5.
        if (_lifeTime > 0f && !Game.Instance.stationManager.IsTransitioning())
        {
            _lifeTime -= Game.clampedDeltaTime * _curves.fryingPanFireStrengthToButterLifeTimeCurve.Evaluate(_fryingTool.fireProperty.value);

            var lifeProgress = _curves.fryingPanButterLifeTimeToScaleCurve.EvaluateXYX(_lifeTime / lifeTime, 1f);
            var newScale = Vector3.Scale(_originalGraphicsScale, lifeProgress);
            graphics.localScale = newScale;
            trail.widthMultiplier = _trailOriginalWidth * lifeProgress.x;
            trail.time = _originalTime * lifeProgress.x;
            // The 2D body takes the x and z components of the progress as its own x and y scale.
            newScale = _physicsOriginalScale;
            newScale.x *= lifeProgress.x;
            newScale.y *= lifeProgress.z;
            butterPhysics.transform.localScale = newScale;

            if (_lifeTime < 0f)
            {
                butterPhysics.simulated = false;
                butterPhysics.gameObject.SetActive(false);
                butterPivot.gameObject.SetActive(false);
            }
        }
        var localPos = _pan.transform.InverseTransformPoint(butterPhysics.position);
        localPos.y = _originalPosition;
        butterPivot.localPosition = localPos;
        // The 90 degree turn about x maps the 2D body's rotation onto the pivot's orientation.
        butterPivot.rotation = butterPhysics.transform.rotation * Quaternion.AngleAxis(90, Vector3.right);
        
        _trailMaterial.SetVector(_panPosID, _pan.fryingPanGraphics.position);
    }

    /// <summary>
    /// Reactivates the butter only if its life had run out, then refills its life and ticks once so
    /// the scale and position apply immediately.
    /// </summary>
    public void Reset()
    {
        if (_lifeTime <= 0f)
        {
            butterPhysics.simulated = true;
            butterPhysics.gameObject.SetActive(true);
            butterPivot.gameObject.SetActive(true);
        }
        _lifeTime = lifeTime;
        Tick();
    }
}
