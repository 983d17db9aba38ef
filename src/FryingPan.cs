/*
 * Drives an interactive frying pan: touches drag it within a clamped radius, and each frame Tick
 * blends spring-smoothed movement, press and release animations, impact animations and fire-driven
 * shaking into one pose for the pan graphics. Setup must run before Tick, because it caches the
 * shared curves, the two-way link with the frying tool and the per-renderer material instances
 * that Tick writes fire and flame properties into. FixedTick turns pan tilt and movement into
 * velocity added to foods not lerping their graphics and to the butter. OnStationUpdate fries
 * foods and passes those that keep sitting outside the pan to a tray. Food collisions, floor
 * impacts and removals all feed one impact animation, which ignores new impacts while one is
 * playing.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class FryingPan : ToolGUI
{
    [Header("References")]
    public Transform fryingPanGraphics;
    public Transform fryingPanWorldPivot;
    public Renderer fryingPanRenderer;
    public Collider2D fryingPanCollider;
    public FryingPanAudioController audioController;

    [Header("SubComponents")]
    public FryingPanOil oil;
    public FryingPanButter butter;
    public FryingPanParticles particles;

    [Header("Flames references")]
    public Renderer flamesRenderer;
    public Renderer panHeatRenderer;
    public Renderer[] fireRenderers;

    /// <summary>
    /// Holds the material instances made from the fire renderers' shared materials in Setup; fire
    /// strength is also pushed through it each Tick.
    /// </summary>
    private MaterialCache _materialCache;
    private Material _flamesMaterial;
    private Material _panHeatMaterial;
    
    // shader property IDs
    private int _fireStrengthID;
    private int _firePosID;
    private int _fireOffsetID;
    private int _flameLengthID;
    private int _flameWidthID;
    private int _flameDeformPosID;
    private int _flameWobleID;
    
    /// <summary>
    /// Spring state for the flame deformation, which trails the pan's offset from the center at the
    /// end of Tick.
    /// </summary>
    private Vector3 _flameDeformPos;
    private Vector3 _flameDeformVelocity;
    /// <summary>
    /// Base wobble read from the flames material in Setup, which Tick then scales by a curve of
    /// flame strength.
    /// </summary>
    private float _flameWobleStrength;

    [Header("Configuration")]
    public float panRadius = 3.0f;
    [Header("Pan Rotation")]
    public float panDamp = 50.0f;
    public float panToTarget = 1000.0f;
    public float panMaxSpeed = 50f;
    [Header("Pan Movement")]
    public float panMovementDamp = 50.0f;
    public float panMovementToTarget = 1000.0f;
    public float panMovementMaxSpeed = 50f;
    public float panMaxMovementRadius = 2f;
    [Header("Flames configuration")]
    public float flameToTarget = 100.0f;
    public float flameDamp = 30.0f;

    protected FoodManager _foodManager;
    [NonSerialized] public FryingTool fryingTool;

    /// <summary>
    /// Rest position of the pan, taken from this transform in Setup; movement, fire strength and
    /// out-of-bounds checks all measure from it.
    /// </summary>
    private Vector3 _pancenter;
    private Quaternion _panOriginalRotation;
    private Vector3 _panOriginalPosition;
    
    /// <summary>
    /// The press, release and impact timers use -1 for idle and count seconds up from 0 while their
    /// animation plays.
    /// </summary>
    private float _pressPanAnimationTime = -1f;
    private float _pressPanAnimationDuration;
    private Vector3 _pressRotation;
    /// <summary>
    /// Only y is used; it holds the press lift, which the release animation then scales back down.
    /// </summary>
    private Vector3 _pressOffset;
    
    private float _releasePanAnimationTime = -1f;
    private float _releasePanAnimationDuration;
    
    private Vector3 _impactOffset;
    private Vector3 _impactAxis;
    private float _impactAnimationTime = -1f;
    private float _impactAnimationDuration;
    private float _impactOffsetStrength;
    private float _impactRotationStrength;
    
    private Vector3 _touchTarget;
    private Vector3 _touchPos;
    private Vector3 _touchStartPos;
    private Vector3 _touchSpeed;
    private Plane _panPlane;

    /// <summary>
    /// _panTarget is where the drag wants the pan to be; _panPos chases it through the spring in
    /// Tick using _panVelocity, which FixedTick also reuses to push foods.
    /// </summary>
    private Vector3 _panTarget;
    private Vector3 _panPosAtStartTouch;
    private Vector3 _panPos;
    private Vector3 _panVelocity;
    private Vector3 _panLerpedVelocity;

    private Material _panMaterial;
    private STTouch _touch;

    [NonSerialized] public AnimationCurveHub.FryingPan curves;

    private float _fireTime;
    private float _fireOffset;
    private float _lerpedFireValue;
    private float _flameStrength;

    private ContactFilter2D _contactFilter;

    /// <summary>
    /// Preallocated buffers let contact queries run without allocating; only the first contact is
    /// read.
    /// </summary>
    private ContactPoint2D[] _contacts = new ContactPoint2D[1];

    private Collider2D[] _overlapColliders = new Collider2D[15];

    public override void Init()
    {
        base.Init();
        InitSubComponent(ref oil);
        InitSubComponent(ref butter);
        InitSubComponent(ref particles);
    }

    public override void Setup()
    {
        base.Setup();
        
        _foodManager = Game.Instance.foodManager;
        // Links the pan and the frying tool both ways; the tool's fire property and fire knob are
        // later read through this reference.
        fryingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.FryingTool) as FryingTool;
        fryingTool.fryingPan = this;
        _pancenter = transform.position;
        panRadius *= panRadius;
        _panOriginalRotation = fryingPanGraphics.rotation;
        _panOriginalPosition = fryingPanGraphics.position;

        curves = Game.Instance.animationCurveHub.fryingPan;
        _pressPanAnimationDuration = curves.fryingPanPressCurve.Duration();
        _releasePanAnimationDuration = curves.fryingPanReleaseCurve.Duration();
        _impactAnimationDuration = curves.fryingPanImpactCurve.Duration();
        
        // Touches are projected onto this plane through the pan center, so drag deltas stay on the
        // pan's surface.
        _panPlane = new Plane(transform.up, _pancenter);
        _panPos = _pancenter;
        _panTarget = _panPos;
        
        // Each fire renderer gets its own instance from the cache. The flames, pan and pan-heat
        // renderers must be among fireRenderers, otherwise their material fields stay null and
        // Tick's property writes fail.
        _materialCache = new MaterialCache();
        for (var i = 0; i < fireRenderers.Length; i++)
        {
            var fireRenderer = fireRenderers[i];
            var mat = _materialCache.Get(fireRenderer.sharedMaterial);
            fireRenderer.material = mat;
            if (fireRenderer == flamesRenderer)
            {
                _flamesMaterial = mat;
            }
            else if (fireRenderer == fryingPanRenderer)
            {
                _panMaterial = mat;
            }
            else if (fireRenderer == panHeatRenderer)
            {
                _panHeatMaterial = mat;
            }
        }

        _fireStrengthID = Shader.PropertyToID("_FireStrength");
        _firePosID = Shader.PropertyToID("_FirePos");
        _fireOffsetID = Shader.PropertyToID("_FireOffset");
        _flameLengthID = Shader.PropertyToID("_FlameLength");
        _flameWidthID = Shader.PropertyToID("_FlameWidth");
        _flameDeformPosID = Shader.PropertyToID("_DeformPos");
        _flameWobleID = Shader.PropertyToID("_WobbleStrength");
        // The authored wobble on the flames material is kept as a base, so Tick scales it instead
        // of replacing it.
        _flameWobleStrength = _flamesMaterial.GetFloat(_flameWobleID);
        
        _contactFilter = new ContactFilter2D();
    }

    public override void LateSetup()
    {
        base.LateSetup();
        // Restricts the contact filter, which Setup created, to the food layer.
        _contactFilter.SetLayerMask(FoodManager.foodLayerMask);
    }

    /// <summary>
    /// The pan claims every touch ray.
    /// </summary>
    public override bool IsInterestedInTouchRay(Ray ray)
    {
        return true;
    }

    /// <summary>
    /// Re-bases the drag on the pan's current position, so a new touch does not snap the pan back
    /// to the previous target. A press starts only when none is running; it also cancels any
    /// release and makes foods jump from the pan position with half the touch-to-pan distance, e.g.
    /// a touch 3 units away gives strength 1.5.
    /// </summary>
    public void OnTouchStart(STTouch touch)
    {
        _panTarget = _panPos;
        _panPosAtStartTouch = _panTarget;
        _touchStartPos = TouchToPos(touch);
        var center = _touchStartPos - _panPos;
        
        if (_pressPanAnimationTime < 0f)
        {
            _pressPanAnimationTime = 0f;
            _releasePanAnimationTime = -1f;
            
            JumpFoods(_panPos, center.magnitude / 2f);
        }
        
        audioController.FryingPanTouchStart(touch);
    }

    /// <summary>
    /// Maps a touch to a world point by intersecting its ray with the pan plane.
    /// </summary>
    private Vector3 TouchToPos(STTouch touch)
    {
        var ray = touch.ToRay();
        _panPlane.Raycast(ray, out var hitDistance);
        var pos = ray.GetPoint(hitDistance);
        return pos;
    }

    /// <summary>
    /// The target follows the drag one to one from where the pan was when the touch began, is
    /// flattened to the center's plane, and is clamped to 90% of panMaxMovementRadius. With a
    /// radius of 2 and the pan starting at the center, a 5-unit drag to the right puts the target
    /// 1.8 units right of center.
    /// </summary>
    public void OnTouchUpdate(STTouch touch)
    {
        _touchTarget = TouchToPos(touch);
        var deltaTarget = _touchTarget - _touchStartPos;
        var xt = curves.fryingPanTouchRemapCurve.x.Evaluate(deltaTarget.x);
        var yt = curves.fryingPanTouchRemapCurve.y.Evaluate(deltaTarget.y);
        _panTarget = _panPosAtStartTouch + deltaTarget;
        var centerDelta = _panTarget - _pancenter;
        centerDelta.z = 0;
        _panTarget = _pancenter + Vector3.ClampMagnitude(centerDelta, panMaxMovementRadius * 0.9f);
        xt = curves.fryingPanTouchRemapCurve.x.Evaluate(deltaTarget.x);
        yt = curves.fryingPanTouchRemapCurve.y.Evaluate(deltaTarget.y);
        audioController.OnFryingPanMove(fryingPanGraphics.position);
    }

    /// <summary>
    /// Starting the release timer lets Tick end the press animation once the press duration has
    /// passed.
    /// </summary>
    public void OnTouchEnd(STTouch touch)
    {
        _releasePanAnimationTime = 0f;
        audioController.FryingPanTouchEnd(touch);
        _touch = null;
    }

    /// <summary>
    /// Walking from the end keeps the indices valid if an entry is removed during the loop; foods
    /// whose graphics are lerping are skipped.
    /// </summary>
    private void JumpFoods(Vector3 center, float strength)
    {
        var foods = _foodManager.sceneFoods;
        for (var i = foods.Count - 1; i >= 0; i--)
        {
            var food = foods[i];
            if (!food.IsLerpingGraphics()) 
            {
                food.Jump(center, strength);
            }
        }
    }

    public override void Tick()
    {
        base.Tick();
        // The pose is rebuilt each frame from the rest pose, so every animation below adds its
        // effect for this frame only.
        var rot = _panOriginalRotation;
        var pos =  _panOriginalPosition;
        if (_touch != null)
        {
            if (_touch.State != STTouchState.Release)
            {
                OnTouchUpdate(_touch);
            }
            else
            {
                OnTouchEnd(_touch);
            }
            
        }
        
        // Spring toward the touch target, with damping capped at a factor of 1 so it cannot
        // reverse the velocity. With dt 0.02 and panDamp 50, the old speed is cleared completely
        // and the new speed is distance × 0.02 × 1000 = 20 × distance, clamped to panMaxSpeed.
        var touchDelta = _touchTarget - _touchPos;
        _touchSpeed -= _touchSpeed * Mathf.Min(1, Game.clampedSmoothDeltaTime * panDamp);
        _touchSpeed += touchDelta * Game.clampedSmoothDeltaTime * panToTarget;
        _touchSpeed = Vector3.ClampMagnitude(_touchSpeed, panMaxSpeed);
        _touchPos += _touchSpeed * Game.clampedSmoothDeltaTime;

        // While pressing, rotation comes from the press curve, scaled on x and z by how far the
        // smoothed touch is from the center. A tilt of up to 5 degrees from the smoothed pan
        // velocity is added, and the z lift comes from the offset curve sampled at the press
        // curve's remapped time.
        if (_pressPanAnimationTime >= 0f)
        {
            _pressPanAnimationTime += Game.deltaTime;
            var touchCenterOffset = _touchPos - _pancenter;
            var xt = curves.fryingPanRotationBasedOnCenterOffsetCurve.x.Evaluate(touchCenterOffset.x);
            var yt = curves.fryingPanRotationBasedOnCenterOffsetCurve.y.Evaluate(touchCenterOffset.y);
            _pressRotation = curves.fryingPanPressCurve.Evaluate(_pressPanAnimationTime);
            _pressRotation.x *= xt;
            _pressRotation.z *= yt;
            var animationOffsetTime = curves.fryingPanPressCurve.timeCurve.Evaluate(_pressPanAnimationTime);
            _pressOffset.y = curves.fryingPanPressOffsetCurve.Evaluate(animationOffsetTime);
            pos.z += _pressOffset.y;
            rot *= Quaternion.Euler(_pressRotation);
            rot *= Quaternion.Euler(
                Utils.SignedLerp(0f, 5f, _panLerpedVelocity.x / 2f), 
                0, 
                Utils.SignedLerp(0f, 5f, _panLerpedVelocity.y/2f)
                );
            _panLerpedVelocity = Vector3.Slerp(_panLerpedVelocity, _panVelocity, Game.deltaTime * 5);

            // A press holds past its duration until a release has begun; only then does control
            // pass to the release branch below.
            if (_pressPanAnimationTime > _pressPanAnimationDuration && _releasePanAnimationTime >= 0f)
            {
                _pressPanAnimationTime = -1f;
            }
        }
        else if (_releasePanAnimationTime >= 0f)
        {
            _releasePanAnimationTime += Game.deltaTime;
            rot *= Quaternion.Euler(Vector3.Scale(_pressRotation, curves.fryingPanReleaseCurve.Evaluate(_releasePanAnimationTime)));
            var time = curves.fryingPanReleaseCurve.timeCurve.Evaluate(_releasePanAnimationTime);
            pos.z += _pressOffset.y * curves.fryingPanReleaseOffsetCurve.Evaluate(time);

            if (_releasePanAnimationTime > _releasePanAnimationDuration)
            {
                _releasePanAnimationTime = -1f;
            }
        }
        
        // The same damped spring as for the touch, here moving the pan's planar position toward
        // _panTarget.
        var delta = _panTarget - _panPos;
        _panVelocity -= _panVelocity * Mathf.Min(1, Game.clampedSmoothDeltaTime * panMovementDamp);
        _panVelocity += delta * ( Game.clampedSmoothDeltaTime * panMovementToTarget);
        _panVelocity = Vector3.ClampMagnitude(_panVelocity, panMovementMaxSpeed);
        var panprev = _panPos;
        _panPos += _panVelocity * Game.clampedSmoothDeltaTime;
        // Takes x and y from the spring-driven pan and keeps z from the press or release lift.
        var wtf = _panPos;
        wtf.z = pos.z;
        pos = wtf;
        
        // An impact adds a lift scaled by its offset strength and a rotation about _impactAxis,
        // both shaped by the impact curves.
        if (_impactAnimationTime >= 0)
        {
            _impactAnimationTime += Game.deltaTime;
            var time = curves.fryingPanImpactCurve.timeCurve.Evaluate(_impactAnimationTime);
            _impactOffset.y = curves.fryingPanImpactOffsetCurve.Evaluate(time) * _impactOffsetStrength;
            pos.z += _impactOffset.y;
            var angle = curves.fryingPanImpactCurve.Evaluate(_impactAnimationTime).z * _impactRotationStrength;
            rot *= Quaternion.AngleAxis(angle, _impactAxis);
            
            if (_impactAnimationTime > _impactAnimationDuration)
            {
                _impactAnimationTime = -1;
            }
        }

        // Fire drives a shake. _fireTime advances at the unattenuated strength, so the shake tempo
        // depends only on the fire level. The amplitude below is reduced by the pan's planar
        // distance from the center and by its vertical lift.
        var fireValue = fryingTool.fireProperty.value;
        
        var fireStrength = curves.fryingPanFireLevelToStrengthCurve.Evaluate(fireValue);
        // Vector2.Distance drops z, so only planar displacement counts.
        var distanceToCenter = Vector2.Distance(pos, _pancenter);
        var verticalDistance = Mathf.Abs(pos.z - _panOriginalPosition.z);
        _fireTime += Game.deltaTime * fireStrength;
        fireStrength *= curves.fryingPanDistanceToFireStrengthCurve.Evaluate(distanceToCenter);
        fireStrength *= curves.fryingPanVerticalDistanceToFireStrengthCurve.Evaluate(verticalDistance);
        
        var fireAnimationProgress = curves.fryingPanFireAnimationTimeCurve.Evaluate(_fireTime);
        var offset = curves.fryingPanFireLevelOffsetCurve.Evaluate(fireAnimationProgress, fireStrength);
            
        pos += offset;
            
        var rotVector = curves.fryingPanFireLevelRotationCurve.Evaluate(fireAnimationProgress, fireStrength);
        rot *= Quaternion.Euler(rotVector);
        fryingPanGraphics.SetPositionAndRotation(pos, rot);

        fireValue = fryingTool.fireProperty.value;
        // Pan heat follows the fire level slowly (rate 0.5 per second), while the flames use rate
        // 2, so the flames react about four times faster.
        _lerpedFireValue = Mathf.Lerp(_lerpedFireValue, fireValue, Game.deltaTime * 0.5f);
        _fireOffset = Mathf.Lerp(_fireOffset, fireValue, Game.deltaTime * 0.5f);
        var panPos = _pancenter;
        _panMaterial.SetVector(_firePosID, panPos);
        _panMaterial.SetFloat(_fireOffsetID, _fireOffset);
        _panMaterial.SetFloat(_fireStrengthID, _lerpedFireValue);
        
        _flameStrength = Mathf.Lerp(_flameStrength, fireValue, Game.deltaTime * 2);
        _materialCache.SetFloat(_fireStrengthID, _flameStrength);
        _flamesMaterial.SetFloat(_flameLengthID, curves.fryingPanFireStrengthToFlameLengthCurve.Evaluate(_flameStrength));
        _flamesMaterial.SetFloat(_flameWidthID, curves.fryingPanFireStrengthToFlameWidthCurve.Evaluate(_flameStrength));
        _flamesMaterial.SetFloat(_flameWobleID, _flameWobleStrength * curves.fryingPanFireStrengthToFlameWobbleFactorCurve.Evaluate(_flameStrength));

        // The flame deformation springs toward the opposite of the pan's offset from the center,
        // with its speed capped at 5.
        var deformTarget = _pancenter - _panPos;
        _flameDeformVelocity -= _flameDeformVelocity * Mathf.Min(1, Game.clampedSmoothDeltaTime * flameDamp);
        _flameDeformVelocity += (deformTarget - _flameDeformPos) * Game.clampedSmoothDeltaTime * flameToTarget;
        _flameDeformVelocity = Vector3.ClampMagnitude(_flameDeformVelocity, 5f);
        _flameDeformPos += _flameDeformVelocity * Game.clampedSmoothDeltaTime;
        _flamesMaterial.SetVector(_flameDeformPosID, _flameDeformPos);
        // Pan heat deforms around the center, expressed in its renderer's local space.
        _panHeatMaterial.SetVector(_flameDeformPosID, panHeatRenderer.transform.InverseTransformPoint(_pancenter));
    }

    /// <summary>
    /// Keeps the sign of the inclination and scales it by a curve of its magnitude; e.g. an
    /// inclination of -0.2 with a curve value of 3 gives -0.6.
    /// </summary>
    private float InclinationToSpeed(float inclination)
    {
        return inclination * curves.fryingPanRotationToSpeedFactorCurve.Evaluate(Mathf.Abs(inclination));
    }

    /// <summary>
    /// Runs only on the HotPlate station type. Each fixed step adds a push to every food not
    /// lerping its graphics and to the butter: a push against the pan tilt (forward.z and right.z)
    /// plus the pan velocity times 6, both multiplied by the fixed timestep.
    /// </summary>
    public override void FixedTick()
    {
        base.FixedTick();
        if (kf.type == StationType.HotPlate)
        {
            var flowForce = 6f;
            var pushForce = new Vector2(-InclinationToSpeed(fryingPanGraphics.forward.z) * Time.fixedDeltaTime, -InclinationToSpeed(fryingPanGraphics.right.z) * Time.fixedDeltaTime);
            pushForce.x += _panVelocity.x * flowForce * Time.fixedDeltaTime;
            pushForce.y += _panVelocity.y * flowForce * Time.fixedDeltaTime;
            var foods = _foodManager.sceneFoods;
            for (var i = foods.Count - 1; i >= 0; i--)
            {
                var food = foods[i];
                if (!food.IsLerpingGraphics()) 
                {
                    food.foodRigidbody.velocity += pushForce;
                }
            }

            butter.butterPhysics.velocity += pushForce;
        }
    }

    /// <summary>
    /// Only Food instances react. Their graphics are remapped from the world pivot to the pan
    /// graphics, and an impact fires with strength mass / 0.4 times the multiplier; e.g. mass 0.2
    /// gives 0.5, or 0.25 when called for a removal.
    /// </summary>
    public void OnFoodImpactOnFloor(SceneFood sceneFood, float strengthMultiplier = 1f)
    {
        var food = sceneFood as Food;
        if (food != null)
        {
            food.RemapGraphicsFromTo(fryingPanWorldPivot, fryingPanGraphics);
            Impact(food.transform.position, (food.foodRigidbody.mass / 0.4f) * strengthMultiplier);
        }
    }
    
    public void TurnOff()
    {
        fryingTool.fireKnob.TurnOff();
    }

    /// <summary>
    /// Restoring the knob level also brings the butter back to full life.
    /// </summary>
    public void TurnOn()
    {
        fryingTool.fireKnob.TurnOn();
        butter.Reset();
    }

    public void OnFoodRemovedFromScene(SceneFood food)
    {
        OnFoodImpactOnFloor(food, 0.5f);
    }

    /// <summary>
    /// Starts an impact only when none is playing. A dynamic impact uses the raw offset from the
    /// moving pan as its axis. Otherwise the offset from the rest center is flattened, turned 90
    /// degrees in the plane and normalized: a contact at (3, 4) from the center gives axis (0.8,
    /// -0.6). Rotation strength is then cut to 20%.
    /// </summary>
    private void Impact(Vector3 pos, float strength, bool relativeToPanDynamicPos = true)
    {
        if (_impactAnimationTime < 0f)
        {
            _impactOffsetStrength = curves.fryingPanImpactOffsetFromStrengthCurve.Evaluate(strength);
            _impactRotationStrength = curves.fryingPanImpactRotationFromStrengthCurve.Evaluate(strength);
            _impactAxis = pos - (relativeToPanDynamicPos ? _panPos : _pancenter);
            if (!relativeToPanDynamicPos)
            {
                _impactAxis.z = 0;
                var mag = _impactAxis.magnitude;
                var bx = _impactAxis.y;
                _impactAxis.y = -_impactAxis.x / mag;
                _impactAxis.x = bx / mag;
                _impactOffset *= 0;
                _impactRotationStrength *= 0.2f;
            }
            _impactAnimationTime = 0;
        }
    }

    /// <summary>
    /// On station start every food is treated as landing on the pan, so each one triggers the
    /// graphics remap and an impact attempt.
    /// </summary>
    public override void OnStationStart()
    {
        base.OnStationStart();
        
        for (var i = _foodManager.sceneFoods.Count - 1; i >= 0; i--)
        {
            var food = _foodManager.sceneFoods[i];
            OnFoodImpactOnFloor(food);
        }
    }

    /// <summary>
    /// Ends an active touch so the release animation and audio run when the station is left.
    /// </summary>
    public override void OnStationEnd()
    {
        if (_touch != null)
        {
            OnTouchEnd(_touch);
        }
    }

    public override void OnStationUpdate()
    {
        base.OnStationUpdate();

        for (var i = _foodManager.sceneFoods.Count - 1; i >= 0; i--)
        {
            var food = _foodManager.sceneFoods[i];
            // Frying advances every frame for every scene food, whether or not it is lerping.
            fryingTool.Fry(food, Time.deltaTime * 0.2f);
            if (!food.IsLerping() && !food.IsLerpingGraphics())
            {
                // Each food is checked at most every 0.1 seconds. Its farthest reach along the
                // radial direction is estimated as the bounds center plus the length of the
                // extents. If that passes the pan radius, a ray cast back inward from 5 units
                // further out finds the collider's real edge. The food counts as out only when
                // that edge is beyond 1.7 times the squared radius, about 1.3 times the radius
                // (3.9 units for a radius of 3).
                if (Game.time -food.outOfBoundsLastCheckTime > 0.1f)
                {
                    food.outOfBoundsLastCheckTime = Game.time;
                    var bounds = food.polygonCollider.bounds;
                    var center = bounds.center;
                    // Giving the center the food's z makes the direction planar; the field keeps
                    // this z afterwards.
                    _pancenter.z = center.z;
                    var direction = (center - _pancenter).normalized;
                    var pos = bounds.center + direction * bounds.extents.magnitude;
                    var dx = pos.x - _pancenter.x;
                    var dy = pos.y - _pancenter.y;
                    var sqrDist = dx * dx + dy * dy;
                    var isOutOfBounds = false;
                    if (sqrDist > panRadius)
                    {
                        var ray = new Ray(pos + direction * 5f, -direction);
                        if (_foodManager.RaycastFood(ray, food, out var hit))
                        {
                            dx = hit.point.x - _pancenter.x;
                            dy = hit.point.y - _pancenter.y;
                            var sqrDist2 = dx * dx + dy * dy;
                            isOutOfBounds = panRadius * 1.7f < sqrDist2;
                        }
                    }

                    // The counter rises on each out check and falls on each in check, floored at
                    // 0. Once it exceeds 3, meaning at least four net out checks, the food is
                    // passed to the temporal tray.
                    food.outOfBoundsCount += isOutOfBounds ? 1 : -1;
                    if (food.outOfBoundsCount < 0)
                    {
                        food.outOfBoundsCount = 0;
                    }
                    else if (food.outOfBoundsCount > 3)
                    {
                        _foodManager.PassFoodToTray(food, TrayPlateType.Temporal);
                    }
                }
                if (food.HasDragger())
                {
                    audioController.MoveFood();
                }
            }
        }

        
    }

    /// <summary>
    /// Takes only the first contact and uses its relative speed as the strength of a planar,
    /// rest-centered impact; the outer check skips the contact query while an impact plays.
    /// </summary>
    public void OnFoodCollision(Collision2D collision)
    {
        if (_impactAnimationTime < 0)
        {
            var cc = collision.GetContacts(_contacts);
            if (cc > 0)
            {
                Impact(_contacts[0].point, _contacts[0].relativeVelocity.magnitude, false);
            }
        }
    }

    /// <summary>
    /// A condiment reaching the pan emits particles, raises the oil amount and plays the oil sound.
    /// </summary>
    public void OnCondimentParticleEnter(Condiment condiment, Vector3 pos)
    {
        particles.EmitParticles(condiment, pos);
        oil.IncreaseLiquidAmount(condiment);
        audioController.AddOil();
    }
}
