/*
 * Animates one food object between poses: a lerp back to a resting pose stored relative to its
 * parent, a disappear animation, and two small reactions, one to a nearby food being grabbed and
 * one to row movement. Start caches the curves and their durations once. FetchStartConfiguration
 * records the resting pose. Each trigger method sets its timer to zero and enables the component
 * so Update runs. In each frame Update plays disappear first, otherwise the lerp, otherwise the
 * reactions, and the reactions only run when neither timer is active.
 */
using System;
using UnityEngine;



public class FoodLoader : MonoBehaviour
{
    public FoodBlueprint foodBlueprint;

    public FoodVariationBlueprint foodVariation;

    public float startingScaleFactor = 1f;

    public float pickUpScaleFactor = 1f;

    // Config
    [NonSerialized] public UnityEngine.Mesh overrideMesh;

    [NonSerialized] public UnityEngine.Mesh _finalMesh;

    // Configuration
    private UnityEngine.Quaternion _originalLocalRot;

    private UnityEngine.Vector3    _originalLocalPos;

    private UnityEngine.Vector3    _originalLocalScale;

    private UnityEngine.Quaternion _lerpStartRot;

    private UnityEngine.Vector3    _lerpStartPos;

    private UnityEngine.Vector3    _lerpStartScale;

    /// <summary>
    /// Every animation timer uses a negative value to mean inactive; zero or more is the elapsed
    /// time fed to its curve.
    /// </summary>
    private float _lerpingAnimationTime = -1f;

    private float _lerpAnimationDuration = 0.1f;

    private float _disappearAnimationDuration;

    private float _disappearAnimationTime = -1f;

    private UnityEngine.Vector3 _disappearStartPosition;

    private UnityEngine.Quaternion _disappearStartRotation;

    private UnityEngine.Vector3 _disappearStartScale;

    private float _reactToRowMovementSign;

    private float _reactToRowMovementAnimationDuration;

    private float _reactToRowMovementAnimationTime = -1f;

    /// <summary>
    /// While zero or more this counts down before the grab reaction starts advancing; the default
    /// of -1 starts it at once.
    /// </summary>
    private float _reactToFoodGrabAnimationDelay = -1f;

    private float _reactToFoodGrabAnimationDuration;

    private float _reactToFoodGrabAnimationTime = -1f;

    // Curves
    private AnimationCurveHub.FridgeStation _curves;

    private UnityEngine.Vector3 _reactionSigns;

    private UnityEngine.Vector3 _reactionOffset;

    private float _reactionStrength;

    private UnityEngine.Renderer[] _renderers;

    private NormalizedVector3AnimationCurve _lerpToBoxCurve;

    private UnityEngine.AnimationCurve _lerpToBoxVerticalCurve;

    [NonSerialized] public bool disableOnTransitionEnd;

    [NonSerialized] public FoodLoader resetOnTransitionEnd;

    /// <summary>
    /// Per-instance multiplier between 0.9 and 1.1, applied to reaction speed and amplitude.
    /// </summary>
    private float _animationRandom;

    public void Start()
    {
        // The null check lets Start run more than once without effect; ReactToFoodGrab calls it
        // directly so the curves are loaded even if Unity has not yet called Start.
        if (_curves == null)
        {
            var animationCurveHub = RootBehaviour<Game>.Instance.animationCurveHub;
            _curves = animationCurveHub.fridgeStation;

            _lerpToBoxCurve         = animationCurveHub.food.lerpToBoxFromTrayTRSCurve;
            _lerpToBoxVerticalCurve = animationCurveHub.food.lerpToBoxFromTrayVerticalCurve;
            _lerpAnimationDuration  = _lerpToBoxCurve.Duration();

            _disappearAnimationDuration =
                _curves.foodDisappearCurve.Duration();

            _reactToFoodGrabAnimationDuration =
                _curves.foodReactToGrabFoodOnBoxOffsetCurve.Duration();

            _reactToRowMovementAnimationDuration =
                _curves.foodReactToRowMovementRotationCurve.Duration();

            _animationRandom =
                UnityEngine.Random.Range(0.9f, 1.1f);

            var meshFilter = GetComponent<UnityEngine.MeshFilter>();
            if (meshFilter != null)
            {
                // sets the unity mesh if we have an overriden mesh
                if (meshFilter.sharedMesh != foodBlueprint.DisplayMesh)
                {
                    overrideMesh = meshFilter.sharedMesh;
                }

                _finalMesh = meshFilter.sharedMesh;
            }
        }
    }

    /// <summary>
    /// Meshes are matched by vertex count only. Without a cached mesh (Start not run, or no
    /// MeshFilter) it compares against the blueprint's display mesh.
    /// </summary>
    public bool HasMesh(UnityEngine.Mesh mesh)
    {
        if (_finalMesh != null)
        {
            return _finalMesh.vertexCount == mesh.vertexCount;
        }

        return foodBlueprint.DisplayMesh.vertexCount == mesh.vertexCount;
    }

    public void FetchStartConfiguration()
    {
        var parent = transform.parent;

        // The pose is stored in parent space, so the lerp target in Update follows the parent if
        // it moves after this call.
        _originalLocalRot =
            UnityEngine.Quaternion.Inverse(parent.rotation)
                  * transform.rotation;

        _originalLocalPos =
            parent.InverseTransformPoint(transform.position);

        _originalLocalScale = transform.localScale;
    }

    /// <summary>
    /// The start pose is taken in world space; the end pose is rebuilt from the parent on every
    /// frame of the lerp.
    /// </summary>
    public void LerpToOriginalConfiguration()
    {
        _lerpingAnimationTime = 0f;
        _lerpStartRot         = transform.rotation;
        _lerpStartPos         = transform.position;
        _lerpStartScale       = transform.localScale;

        enabled = true;
    }

    public void AnimateDisappear()
    {
        _disappearAnimationTime  = 0f;
        _disappearStartRotation  = transform.rotation;
        _disappearStartPosition  = transform.position;
        _disappearStartScale     = transform.localScale;

        enabled = true;
    }

    public void ReactToRowMovement(float direction)
    {
        // A row reaction already playing is not restarted. The direction is scaled by the instance
        // multiplier and given a random sign.
        if (_reactToRowMovementAnimationTime < 0f)
        {
            _reactToRowMovementAnimationTime = 0f;
            _reactToRowMovementSign = direction * _animationRandom * Utils.RandomSign();
            enabled = true;
        }
    }

    public void ReactToFoodGrab(FoodLoader food,
                                float      strength = 1f,
                                float      delay    = -1f)
    {
        Start();

        _reactToFoodGrabAnimationTime  = 0f;
        _reactToFoodGrabAnimationDelay = delay;

        // The offset points from the grabbed food to this one. Strength is read from a distance
        // curve: with strength 1, a curve value of 0.5 and a multiplier of 1, the offset is
        // halved.
        _reactionOffset =
            transform.position - food.transform.position;

        _reactionStrength =
            strength
                * _curves.foodReactionsDistanceToStrengthCurve.Evaluate(_reactionOffset.magnitude);

        _reactionOffset *=
            _animationRandom * _reactionStrength;

        // The signs point back toward the grabbed food; Update reads only the x sign.
        _reactionSigns.x = UnityEngine.Mathf.Sign(-_reactionOffset.x);
        _reactionSigns.y = UnityEngine.Mathf.Sign(-_reactionOffset.y);
        _reactionSigns.z = UnityEngine.Mathf.Sign(-_reactionOffset.z);

        enabled = true;
    }

    public UnityEngine.Bounds GetBounds()
    {
        if (_renderers == null)
        {
            _renderers = gameObject.GetComponentsInChildren<UnityEngine.Renderer>(true);
        }

        // Rotation is briefly set to identity so the first renderer's axis-aligned bounds follow
        // the object's own axes, and is then restored.
        var rot        = transform.rotation;
        transform.rotation = UnityEngine.Quaternion.identity;

        var bounds = _renderers[0].bounds;
        transform.rotation = rot;

        return bounds;
    }

    /// <summary>
    /// Restores the stored pose and stops the disappear and grab reactions; the lerp and row timers
    /// and enabled are left unchanged.
    /// </summary>
    public void Reset()
    {
        gameObject.SetActive(true);

        transform.localPosition = _originalLocalPos;
        transform.localRotation = _originalLocalRot;
        transform.localScale    = _originalLocalScale;

        _disappearAnimationTime         = -1f;
        _reactToFoodGrabAnimationTime   = -1f;
    }
    
    public UnityEngine.Vector3 GetOriginalScale()
    {
        return _originalLocalScale;
    }

    private void Update()
    {
        // When disappear ends the component stays enabled. The next frame reaches the reaction
        // branch, which disables it without writing the transform if no reaction is running.
        if (_disappearAnimationTime >= 0f)
        {
            _disappearAnimationTime += Game.deltaTime;

            
            var animationValues = _curves.foodDisappearCurve.Evaluate(_disappearAnimationTime);
            var position        = _disappearStartPosition;
            // Curve x moves the object forward along z and half as much upward, y is a pitch in
            // degrees applied about the world x axis, and z multiplies the starting scale.
            position.z += animationValues.x;
            position.y += animationValues.x * 0.5f;

            var scale = _disappearStartScale * animationValues.z;
            transform.SetPositionAndRotation(
                position,
                UnityEngine.Quaternion.Euler(animationValues.y, 0f, 0f)
                    * _disappearStartRotation
            );

            transform.localScale = scale;

            if (_disappearAnimationTime > _disappearAnimationDuration)
            {
                _disappearAnimationTime = -1f;
            }
        }
        else if (_lerpingAnimationTime >= 0f)
        {
            _lerpingAnimationTime += Game.deltaTime;

            var parent = transform.parent;
            
            var values         = _lerpToBoxCurve.Evaluate(_lerpingAnimationTime);
            var positionFactor = values.x;
            var rotationFactor = values.y;
            var scaleFactor    = values.z;

            var to_position = parent.TransformPoint(_originalLocalPos);
            var to_rotation = parent.rotation * _originalLocalRot;

            var position = UnityEngine.Vector3.LerpUnclamped(
                _lerpStartPos, to_position, positionFactor
            );

            // The vertical arc is added on top of the lerp and sampled with normalised time (0 to
            // 1). The TRS curve above is sampled in seconds. The unclamped lerps let curve values
            // outside 0..1 overshoot.
            position.y += _lerpToBoxVerticalCurve.Evaluate(_lerpingAnimationTime / _lerpAnimationDuration);

            var rotation = UnityEngine.Quaternion.LerpUnclamped(
                _lerpStartRot, to_rotation, rotationFactor
            );

            transform.SetPositionAndRotation(position, rotation);

            transform.localScale = UnityEngine.Vector3.LerpUnclamped(
                _lerpStartScale, _originalLocalScale, scaleFactor
            );

            if (_lerpingAnimationTime > _lerpAnimationDuration)
            {
                _lerpingAnimationTime = -1f;
                enabled               = false;

                // resetOnTransitionEnd must be set whenever this flag is. The flag itself is not
                // cleared here.
                if (disableOnTransitionEnd)
                {
                    gameObject.SetActive(false);

                    resetOnTransitionEnd.Reset();
                    resetOnTransitionEnd = null;
                }
            }
        }
        else
        {
            // Each frame the pose starts again from the stored resting pose and the reaction
            // offsets are added to it. The two reactions therefore combine without building up
            // over frames.
            var appliedTransform = false;
            var localPosition    = _originalLocalPos;
            var localRotation    = _originalLocalRot;
            var localScale       = _originalLocalScale;

            if (_reactToFoodGrabAnimationTime >= 0f)
            {
                // During the delay the animation time stays at zero, so the component remains
                // enabled.
                if (_reactToFoodGrabAnimationDelay >= 0f)
                {
                    _reactToFoodGrabAnimationDelay -= Game.deltaTime;
                }
                else
                {
                    appliedTransform = true;

                    // With the multiplier in the time step, a multiplier of 1.1 ends the reaction
                    // in about 1/1.1 of the curve's duration.
                    _reactToFoodGrabAnimationTime +=
                        Game.deltaTime * _animationRandom;

                    // Normalised progress drives the rotation and scale curves; the offset curve
                    // is sampled in seconds.
                    var progress =
                        _reactToFoodGrabAnimationTime
                        / _reactToFoodGrabAnimationDuration;

                    var position =
                        _curves.foodReactToGrabFoodOnBoxOffsetCurve
                                .Evaluate(_reactToFoodGrabAnimationTime);

                    position.x *= _reactionOffset.x;
                    position.y *= _reactionOffset.y;
                    position.z *= _reactionOffset.z;

                    localPosition += position;

                    var rotationEuler =
                        _curves.foodReactToGrabFoodOnBoxRotationCurve
                                .Evaluate(progress, 1f);

                    // Roll about z is flipped by the side the grabbed food lies on along x; pitch
                    // and yaw are only scaled by strength.
                    rotationEuler.z *= _reactionSigns.x * _reactionStrength;
                    rotationEuler.y *= _reactionStrength;
                    rotationEuler.x *= _reactionStrength;

                    localRotation *= UnityEngine.Quaternion.Euler(rotationEuler);

                    var scale =
                        _curves.foodReactToGrabFoodOnBoxScaleCurve
                                .Evaluate(progress, 1f);

                    scale.x *= _reactionStrength;
                    scale.y *= _reactionStrength;
                    scale.z *= _reactionStrength;

                    // The scale curve adds to the resting scale rather than multiplying it.
                    localScale += scale;

                    if (_reactToFoodGrabAnimationTime > _reactToFoodGrabAnimationDuration)
                    {
                        _reactToFoodGrabAnimationTime = -1f;
                    }
                }
            }

            if (_reactToRowMovementAnimationTime >= 0f)
            {
                appliedTransform = true;

                _reactToRowMovementAnimationTime +=
                    Game.deltaTime * _animationRandom;

                // The row rotation is applied after any grab rotation in the same frame.
                localRotation *=
                    UnityEngine.Quaternion.Euler(
                        _curves.foodReactToRowMovementRotationCurve
                                .Evaluate(_reactToRowMovementAnimationTime)
                        * _reactToRowMovementSign
                    );

                if (_reactToRowMovementAnimationTime > _reactToRowMovementAnimationDuration)
                {
                    _reactToRowMovementAnimationTime = -1f;
                }
            }

            // The transform is written only when a reaction advanced this frame, so a grab still
            // waiting out its delay leaves the pose as it is.
            if (appliedTransform)
            {
                transform.localPosition = localPosition;
                transform.localScale    = localScale;
                transform.localRotation = localRotation;
            }

            // The component switches off only after both reactions have finished.
            if (_reactToRowMovementAnimationTime < 0f
                && _reactToFoodGrabAnimationTime < 0f)
            {
                enabled = false;
            }
        }
    }
}
