/*
 * Drives one food object's rendering, 2D collision shape and on-screen motion on top of SceneFood.
 * SetFoodInstance must run first. It caches the station manager, the curve sets, the gravity scale
 * and the graphics scale, then builds the mesh and collider through UpdateGraphics and
 * UpdatePhysics. Hulls of attached trash pieces are tracked in _subFoodColliders by path index.
 * Depending on _useCompositeColliderSolution, each hull is either an extra path on the main
 * PolygonCollider2D or its own collider merged by a CompositeCollider2D. Update plays the impact
 * squash, the scripted lerp into the scene and the fall back onto the physics plane. LateUpdate
 * remaps the graphics from one pivot to another, adds the frying-pan jump and surface curves, and
 * smooths toward the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class Food : SceneFood
{
    [Header("Rendering")]
    public MeshFilter meshFilter;

    [Header("Physics")]
    public PolygonCollider2D polygonCollider;
    [NonSerialized]
    public float polygonArea;
    public Rigidbody2D foodRigidbody;

    private CompositeCollider2D _compositeCollider;

    private bool _useCompositeColliderSolution;
    private float _lastInteractionTime;
    private int _tapCount = 0;

    NormalizedVector3AnimationCurve _lerpFoodTRSCurve;

    private StationManager _stationManager;
    public Plane _physicsPlane { get; private set; }

    private Vector3 _lerpStartPos, _lerpEndPos;
    private Quaternion _lerpStartRot, _lerpEndRot;
    private Vector3 _lerpStartScale, _lerpEndScale;

    private float _originalGravityScale;

    [Header("Interaction")]
    private bool _isDraggable = true;

    private const float LERP_ANIMATION_TIME_NONE = -1f;
    private float _lerpAnimationTime = LERP_ANIMATION_TIME_NONE, _lerpAnimationDuration = -1f;

    private bool _depthFakePhysicsEnabled;
    private Vector3? _depthFakeStartPos = null;
    private Quaternion _graphicsOrigRotation = Quaternion.identity;
    private Quaternion? _graphicsStartRotation = null;
    private Vector3 _graphicsOriginalScale;

    [NonSerialized]
    public float creationTime;
    [NonSerialized]
    public float outOfBoundsLastCheckTime;
    [NonSerialized]
    public float outOfBoundsCount;

    /// <summary>
    /// With depth fake physics on, this returns the mesh's z half-extent, which Update adds along
    /// the plane normal so the body rests that far off the plane; otherwise it returns 0.
    /// </summary>
    public override float GetPhysicsPlaneOffset()
    {
        if (_depthFakePhysicsEnabled)
            return meshFilter.sharedMesh.bounds.extents.z;

        return 0f;
    }

    public override void SetFoodInstance(FoodInstance foodInstance)
    {
        // The base call runs first so foodInstance is set before anything below reads it.
        base.SetFoodInstance(foodInstance);

        // creationTime feeds GetActiveTime and the first-frame render check in LateUpdate.
        creationTime = Game.time;

        // This must be assigned before UpdateGraphics, which reads the station type.
        _stationManager = RootBehaviour<Game>.Instance.stationManager;

        // Disable the Continuous collision detection option for low end devices
        if (SingleBehaviour<DeviceLockFilterManager>.Instance.lowQualityPhysicsFilter.Passed)
        {
            foodRigidbody.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        }

        // float.MinValue marks "no interaction yet", so GetActiveTime falls back to creationTime
        // because MinValue is below it.
        _lastInteractionTime = float.MinValue;        

        UpdateGraphics();
        UpdatePhysics();

        // This is captured so MoveToNewStation can restore it after PrepareForStationTransition
        // lowers it to 0.3.
        _originalGravityScale = foodRigidbody.gravityScale;

        // The frying-pan curves and the jump duration are fetched once per object, while the food
        // and feel curves are refreshed on every call because the feel depends on the blueprint.
        if (_fryingPanCurves == null)
        {
            _fryingPanCurves = RootBehaviour<Game>.Instance.animationCurveHub.fryingPan;
            _fakeJumpAnimationDuration = _fryingPanCurves.fryingPanFoodRotationJump.Duration();
        }
        _curves = RootBehaviour<Game>.Instance.animationCurveHub.food;
        _feelCurves = _curves.GetFeelCurves(foodInstance.blueprint.foodFeel);
        _impactAnimationDuration = _feelCurves.impactReactionScaleCurve.Duration();
        // This is the base scale that the impact animation in Update adds its offsets to.
        _graphicsOriginalScale = GetRenderTransform().localScale;
    }

    Transform _worldPivot;
    Transform _remapPivot;

    /// <summary>
    /// Copies the display mesh, refreshes the existing shadow or fetches one, and picks the
    /// material from the station type: HotPlate gives FryingPanView, Cutting gives
    /// PresentationView, and any other type gives Normal.
    /// </summary>
    public void UpdateGraphics()
    {
        meshFilter.sharedMesh = foodInstance.displayMesh;

        if (_shadow != null)
        {
            SetShadowMesh();
        }
        else
        {
            GetShadow();
        }

        var type = FoodManager.MaterialType.Normal;
        if (_stationManager.type == StationType.HotPlate)
        {
            type = FoodManager.MaterialType.FryingPanView;
        }
        else if (_stationManager.type == StationType.Cutting)
        {
            type = FoodManager.MaterialType.PresentationView;
        }
        SetMaterialType(type);

        foodInstance.UpdateCookingState(FoodCookingState.Fried, 0.0f);
    }

    /// <summary>
    /// Applies the instance's property block to the renderer only when the instance has one.
    /// </summary>
    public void UpdateMaterial()
    {
        MaterialPropertyBlock pb = foodInstance.GetPropertyBlock();
        if (pb != null)
        {
            foodInstance.SetMaterialPropertyBlock(meshRenderer);
        }
    }

    /// <summary>
    /// Does nothing while hullPaths is null. Otherwise pathCount is first reset to the hull count,
    /// which drops previously appended trash paths, and the sub-collider list is rebuilt to match.
    /// Example: with 1 hull path and 2 qualifying trash attachments, the non-composite branch ends
    /// with pathCount 3 and sub-colliders at paths 1 and 2.
    /// </summary>
    public void UpdatePhysics()
    {
        if (foodInstance.hullPaths == null) return;

        polygonCollider.pathCount = foodInstance.hullPaths.Count;
        for (var pathIndex = 0; pathIndex < foodInstance.hullPaths.Count; pathIndex++)
        {
            polygonCollider.SetPath(pathIndex, foodInstance.hullPaths[pathIndex]);
        }

        _subFoodColliders.Clear();
        for (int i = 0; i < foodInstance.foodAttachments.Count; i++)
        {
            FoodAttachmentPoint attachment = foodInstance.foodAttachments[i];
            FoodInstance attachFood = attachment.connectedPoint.ownerInstance;
            var addLogic = attachFood.blueprint.ColliderTrash;
            // Only attachments whose connected owner's blueprint has both TrashObject and
            // ColliderTrash set get a collider.
            if (attachFood.blueprint.TrashObject && addLogic)
            {
                AddCollider(attachFood);
            }
        }

        UpdateCompositeCollider();

        // polygonArea takes the rigidbody's mass rather than a value computed from the paths.
        polygonArea = foodRigidbody.mass;
    }
    
    /// <summary>
    /// One pass finds the first entry for attachedFood and decrements the pathCount of every entry
    /// after it, so those entries already name the slot their path will move to. Each later path is
    /// then copied down one slot and the last slot is dropped. Example: entries at paths 1, 2 and
    /// 3, removing the one at 1, leaves paths 1 and 2 and lowers pathCount from 4 to 3. If no entry
    /// matches, nothing changes.
    /// </summary>
    public void RemoveCollider(FoodInstance attachedFood)
    {
        var index = -1;
        for (int i = 0; i < _subFoodColliders.Count; ++i)
        {
            SubFoodCollider otherCollider = _subFoodColliders[i];
            if (index < 0)
            {
                if (otherCollider.foodInstance == attachedFood)
                    index = i;
                continue;
            }

            otherCollider.pathCount--;
        }
        if (index >= 0)
        {
            _subFoodColliders.RemoveAt(index);
            
            for (int i = index; i < _subFoodColliders.Count; ++i)
            {
                SubFoodCollider otherCollider = _subFoodColliders[i];
                // The path, already moved into root local space, comes down from the slot above.
                polygonCollider.SetPath(otherCollider.pathCount, polygonCollider.GetPath(otherCollider.pathCount + 1));
            }
            polygonCollider.pathCount--;
        }
    }

    /// <summary>
    /// A linear search that returns the first entry for that instance, or null.
    /// </summary>
    public SubFoodCollider GetSubFoodCollider(FoodInstance foodInstance)
    {
        for (int i = 0; i < _subFoodColliders.Count; i++)
        {
            SubFoodCollider subCollider = _subFoodColliders[i];
            if (subCollider.foodInstance == foodInstance)
            {
                return subCollider;
            }
        }
        return null;
    }

    /// <summary>
    /// The entries are kept in the same order as their paths in the shared collider, because
    /// RemoveCollider's shifting relies on that order.
    /// </summary>
    List<SubFoodCollider> _subFoodColliders = new List<SubFoodCollider>();
    /// <summary>
    /// Links an attached food to the collider and path index that hold its hull.
    /// </summary>
    public class SubFoodCollider
    {
        public PolygonCollider2D polygonCollider;
        public int pathCount;
        public FoodInstance foodInstance;

        /// <summary>
        /// Moves the ray into the attached food's local space and makes a segment 100
        /// direction-lengths each way. The sign of a 2D cross product then tells which side of that
        /// line each vertex of the first hull path lies on. It returns true as soon as two
        /// consecutive vertices fall on opposite sides. Example: origin (0,0) and end (0,1) make
        /// the side equal to p.x, so vertices (-1,0) then (1,0) give -1 and 1, and the test hits. A
        /// vertex exactly on the line gives 0 and never triggers.
        /// </summary>
        public bool Raycast(Ray ray)
        {
            var origin = foodInstance.worldToLocalMatrix.MultiplyPoint3x4(ray.origin);
            var dir = foodInstance.worldToLocalMatrix.MultiplyVector(ray.direction) * 100.0f;
            var end = origin + dir;
            origin -= dir;

            Vector2[] path = foodInstance.hullPaths[0];

            var prevSide = 0.0f;

            for (int i = 0; i < path.Length; i++)
            {
                var p = path[i];

                var thisSide = (p.x - origin.x) * (end.y - origin.y) - (p.y - origin.y) * (end.x - origin.x);
                if (i > 0 && thisSide * prevSide < 0.0f)
                {
                    return true;
                }
                prevSide = thisSide;
            }
            return false;
        }
    }

    /// <summary>
    /// Passing a null worldPivot turns remapping off. A non-null one seeds the smoothed pose from
    /// the current graphics transform, so LateUpdate's smoothing starts without a jump.
    /// </summary>
    public void RemapGraphicsFromTo(Transform worldPivot, Transform remapPivot)
    {
        _worldPivot = worldPivot;
        _remapPivot = remapPivot;

        if (_worldPivot != null)
        {
            var graphicsTransform = GetRenderTransform();

            _lerpedRot = graphicsTransform.rotation;
            _lerpedPos = graphicsTransform.position;
        }
    }

    public bool HasRemapping()
    {
        return _worldPivot != null;
    }

    /// <summary>
    /// In the composite branch, the composite is created once with manual generation, and each
    /// trash piece gets a new PolygonCollider2D holding its first hull path, offset by
    /// TrashOriginOffset. Otherwise the first hull path is appended to the main collider at the old
    /// path count. That path is carried into root-local space when the instance's matrix is a valid
    /// TRS, and left unchanged when it is not.
    /// </summary>
    private void AddCollider(FoodInstance attachedFood)
    {
        SubFoodCollider subCollider;
        if (_useCompositeColliderSolution)
        {
            if (_compositeCollider == null)
            {
                _compositeCollider = gameObject.AddComponent<CompositeCollider2D>();
                _compositeCollider.generationType = CompositeCollider2D.GenerationType.Manual;
                _compositeCollider.geometryType = CompositeCollider2D.GeometryType.Polygons;
            }
            subCollider = new SubFoodCollider()
            {
                foodInstance = attachedFood,
                polygonCollider = gameObject.AddComponent<PolygonCollider2D>(),
                pathCount = 0,
            };
            subCollider.polygonCollider.SetPath(0, attachedFood.hullPaths[0]);
            subCollider.polygonCollider.offset = attachedFood.blueprint.TrashOriginOffset;
        }
        else
        {
            subCollider = new SubFoodCollider()
            {
                foodInstance = attachedFood,
                polygonCollider = polygonCollider,
                pathCount = polygonCollider.pathCount,
            };
            polygonCollider.pathCount++;
            attachedFood.FetchTRS();

            var path = attachedFood.hullPaths[0];
            if (attachedFood.objectToRootLocalMatrix.ValidTRS())
            {
                var newPath = new Vector2[path.Length];
                for (var i = 0; i < path.Length; ++i)
                {
                    newPath[i] = attachedFood.objectToRootLocalMatrix.Multiply2x4(path[i]);
                }
                path = newPath;
            }
            polygonCollider.SetPath(subCollider.pathCount, path);
        }
        _subFoodColliders.Add(subCollider);
    }

    /// <summary>
    /// Manual generation means the composite shape is rebuilt only by this explicit call.
    /// </summary>
    private void UpdateCompositeCollider()
    {
        if (_compositeCollider != null)
        {
            _compositeCollider.GenerateGeometry();
        }
    }

    /// <summary>
    /// The strength is the impact curve at normalizedImpact times the blueprint's feelFactor. Only
    /// a positive strength starts the animation, by setting its time to 0; Update then advances it.
    /// </summary>
    public void ReactToCollision(Vector3 point, float normalizedImpact)
    {
        _impactAnimationStrength = _curves.foodImpactSpeedToScaleFactor.Evaluate(normalizedImpact);
        _impactAnimationStrength *= (foodInstance.blueprint.feelFactor);

        if (_impactAnimationStrength > 0f)
        {
            _impactPosition = point;

            _impactAnimationSpeed = _curves.foodImpactSpeedToSpeedFactor.Evaluate(normalizedImpact);

            _impactAnimationTime = 0f; // start the animation
        }
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions are ignored while an impact animation is running, meaning its time is 0 or
        // more.
        if (_impactAnimationTime < 0f)
        {
            var numContacts = collision.GetContacts(ContactsPoint2DUtils.contactPoints);
            if (numContacts > 0)
            {
                var impact = ContactsPoint2DUtils.contactPoints[0].relativeVelocity;
                // Estimate the impact, from the relative velocity. 4 m/s is too much.
                var normalizedImpact = Mathf.Min(1f, impact.magnitude / 4f);

                ReactToCollision((Vector3)(ContactsPoint2DUtils.contactPoints[0].point), normalizedImpact);

                RootBehaviour<Game>.Instance.foodAudioController.PlayCollisionEffect(foodInstance, System.DateTime.Now, normalizedImpact, 0f);
            }
        }
    }

    public void OnDrawGizmos()
    {
        if (foodInstance != null)
            foodInstance.OnDrawGizmos();
    }

    public void Update()
    {
        base.Update();

        // Time advances scaled by the impact speed, and the scale is the original scale plus the
        // curve offset times the strength. Once the duration is reached, time goes back to -1 and
        // the last scale stays applied.
        if (_impactAnimationTime >= 0f)
        {
            _impactAnimationTime += Game.deltaTime * _impactAnimationSpeed;

            var scale = _graphicsOriginalScale;
            var impactAnimationOffset = _feelCurves.impactReactionScaleCurve.EvaluateXYX(_impactAnimationTime);
            scale += impactAnimationOffset * _impactAnimationStrength;
            meshFilter.transform.localScale = scale;
            if (_impactAnimationTime >= _impactAnimationDuration)
            {
                _impactAnimationTime = -1f;
            }
        }

        // The curve's x, y and z drive position, rotation and scale separately, and the lerps are
        // unclamped, so the curve may overshoot. At the end simulation is switched back on
        // whatever DisablePhysics did at the start.
        if (_lerpAnimationTime >= 0)
        {
            _lerpAnimationTime += Time.deltaTime;
            var lerpValues = _lerpFoodTRSCurve.Evaluate(_lerpAnimationTime);
            var lerpedPos = Vector3.LerpUnclamped(_lerpStartPos, _lerpEndPos, lerpValues.x);
            var lerpedRot = Quaternion.LerpUnclamped(_lerpStartRot, _lerpEndRot, lerpValues.y);
            var lerpScale = Vector3.LerpUnclamped(_lerpStartScale, _lerpEndScale, lerpValues.z);
            transform.SetPositionAndRotation(lerpedPos, lerpedRot);
            transform.localScale = lerpScale;
            if (_lerpAnimationTime > _lerpAnimationDuration)
            {
                foodRigidbody.simulated = true;
                _lerpAnimationTime = LERP_ANIMATION_TIME_NONE;
            }
        }

        // While dragged, each reported interaction restarts the fall timer and records the
        // graphics pose that the fall starts from.
        if (dragger != null)
        {
            var lastInteractionTime = dragger.GetLastInteractionTime();
            if (lastInteractionTime != float.MinValue)
            {
                _lastInteractionTime = Time.time;
                _depthFakeStartPos = meshFilter.transform.position;
                _graphicsStartRotation = meshFilter.transform.localRotation;
            }
        }

        // Runs only when not dragged, not lerping and simulated. The body is snapped to the
        // nearest point on the plane plus the normal times the offset, and its z blends from the
        // recorded start z along fallCurve. Time is scaled by 0.3 s, so 0.15 s after release
        // evaluates the curves at 0.5. The mesh rotation blends from the recorded start back to
        // _graphicsOrigRotation.
        if (_depthFakePhysicsEnabled && dragger == null && _lerpAnimationTime < 0f)
        {
            if (foodRigidbody.simulated)
            {
                var timeSinceInteraction = (Time.time - _lastInteractionTime) / 0.3f;
                var dist = _physicsPlane.GetDistanceToPoint(transform.position);
                var distAbs = Mathf.Abs(dist);
                var targetOffset = GetPhysicsPlaneOffset();
                var planeClosestPoint = _physicsPlane.ClosestPointOnPlane(transform.position) + _physicsPlane.normal * targetOffset;
                if (_depthFakeStartPos != null)
                {
                    planeClosestPoint.z = Mathf.LerpUnclamped(
                        planeClosestPoint.z,
                        _depthFakeStartPos.Value.z,
                        RootBehaviour<Game>.Instance.animationCurveHub.depthFakePhysics.fallCurve.Evaluate(timeSinceInteraction));
                    transform.position = planeClosestPoint;
                }
                else
                {
                    transform.position = planeClosestPoint;
                }
                if (_graphicsStartRotation != null)
                {
                    var lerpRot = Quaternion.LerpUnclamped(
                        _graphicsStartRotation.Value,
                        _graphicsOrigRotation,
                        RootBehaviour<Game>.Instance.animationCurveHub.depthFakePhysics.fallRotationBackLerp.Evaluate(timeSinceInteraction));
                    meshFilter.transform.localRotation = lerpRot;
                }
            }
        }
    }

    private float _fakeJumpAnimationDuration = 0.0f;
    /// <summary>
    /// -1 means no jump is playing, the same convention as _impactAnimationTime.
    /// </summary>
    private float _fakeJumpAnimationTime = -1f;
    private float _fakeJumpRotationStrength;
    private float _fakeJumpHeightStrength;
    private float _fakeJumpRandom;
    private Vector3 _fakeJumpAxis;
    private AnimationCurveHub.FryingPan _fryingPanCurves;
    private AnimationCurveHub.Food _curves;
    private AnimationCurveHub.FoodFeelCurves _feelCurves;

    private float _impactAnimationTime = -1f;
    private float _impactAnimationDuration;
    private float _impactAnimationSpeed;
    private float _impactAnimationStrength;
    private Vector3 _impactPosition;

    /// <summary>
    /// Ignored while a jump is playing. Height strength is the mass curve times the
    /// distance-to-height curve, and rotation strength is the mass curve times the
    /// distance-to-rotation curve times the speed curve. The current velocity becomes the tilt
    /// axis, and a random factor of 0.9 to 1.2 scales how fast LateUpdate plays the jump.
    /// </summary>
    public void Jump(Vector3 point, float strength)
    {
        if (_fakeJumpAnimationTime < 0)
        {
            var distance = Vector2.Distance(transform.position, point);

            _fakeJumpAxis = foodRigidbody.velocity;
            var velocity = _fakeJumpAxis.magnitude;
            _fakeJumpRotationStrength = _fryingPanCurves.fryingPanFoodMassToJumpFactorCurve.Evaluate(foodRigidbody.mass);
            _fakeJumpHeightStrength = _fakeJumpRotationStrength;
            _fakeJumpHeightStrength *= _fryingPanCurves.fryingPanFoodDistanceToJumpStrengthCurve.Evaluate(distance);
            _fakeJumpRotationStrength *= _fryingPanCurves.fryingPanFoodDistanceToJumpRotationStrengthCurve.Evaluate(distance);
            _fakeJumpRotationStrength *= _fryingPanCurves.fryingPanFoodSpeedToJumpStrengthCurve.Evaluate(velocity);
            _fakeJumpRandom = UnityEngine.Random.Range(0.9f, 1.2f);
            _fakeJumpAnimationTime = 0;
        }
    }

    [NonSerialized]
    private Quaternion _lerpedRot;
    [NonSerialized]
    private Vector3 _lerpedPos;

    /// <summary>
    /// With remapping on, this takes the body's world pose and adds any jump, re-expresses the pose
    /// relative to _worldPivot, and places it the same way relative to _remapPivot. It raises y by
    /// the surface curve at the planar distance from the pivot and adds a tilt driven by velocity.
    /// </summary>
    public void LateUpdate()
    {
        if (_worldPivot != null)
        {
            var graphicsTransform = GetRenderTransform();
            if (!IsLerpingGraphics())
            {
                var worldPos = transform.position;
                var worldRot = transform.rotation;
                if (_fakeJumpAnimationTime >= 0f)
                {
                    // The jump adds height on z and rotates about the velocity direction, about
                    // forward, and about the in-plane perpendicular of the velocity.
                    _fakeJumpAnimationTime += Game.deltaTime * _fakeJumpRandom;
                    var time01 = _fryingPanCurves.fryingPanFoodRotationJump.timeCurve.Evaluate(_fakeJumpAnimationTime);
                    var hOffset = _fryingPanCurves.fryingPanFoodOffsetJumpCurve.Evaluate(time01);
                    worldPos.z += hOffset * _fakeJumpHeightStrength;

                    var rot = _fryingPanCurves.fryingPanFoodRotationJump.Evaluate(_fakeJumpAnimationTime);
                    var axis = _fakeJumpAxis;
                    // At zero velocity the axis magnitude is zero, so the axis is left at zero
                    // rather than divided.
                    var axisMag = axis.magnitude;
                    if (axisMag > 0f) axis /= axisMag;
                    var axis01 = new Vector3(axis.y, -axis.x, 0f);
                    var axis02 = Vector3.forward;

                    var rotStrength = _fakeJumpRotationStrength;
                    worldRot *= Quaternion.AngleAxis(rotStrength * rot.z, axis);
                    worldRot *= Quaternion.AngleAxis(rotStrength * rot.y, axis02);
                    worldRot *= Quaternion.AngleAxis(rotStrength * rot.x, axis01);

                    if (_fakeJumpAnimationTime >= _fakeJumpAnimationDuration)
                    {
                        _fakeJumpAnimationTime = -1.0f;
                    }
                }

                var localPos = _worldPivot.InverseTransformPoint(worldPos);

                var remapPos = _remapPivot.TransformPoint(localPos);

                var dist = Mathf.Sqrt(localPos.x * localPos.x + localPos.y * localPos.y);
                var normalZOffset = _fryingPanCurves.fryingPanSurfaceOffsetCurve.Evaluate(dist);
                remapPos.y += normalZOffset;

                var velocity = foodRigidbody.velocity;
                worldRot *= Quaternion.Euler(Utils.SignedLerp(0f, 10f, velocity.x), 0f, Utils.SignedLerp(0f, 10f, velocity.y));
                
                var localRot = Quaternion.Inverse(_worldPivot.rotation) * worldRot;
                var remapRot = _remapPivot.rotation * localRot;
                // The factor is deltaTime times 5, so at 60 fps about 8% of the remaining gap
                // closes each frame. z is copied straight across, so only x and y are smoothed.
                _lerpedRot = Quaternion.Lerp(_lerpedRot, remapRot, Game.deltaTime * (60f * 1f / 12f));
                _lerpedPos.z = remapPos.z;
                _lerpedPos = Vector3.Lerp(_lerpedPos, remapPos, Game.deltaTime * (60f * 1f / 12f));

                graphicsTransform.SetPositionAndRotation(_lerpedPos, _lerpedRot);
            }
            else
            {
                _lerpedRot = graphicsTransform.rotation;
                _lerpedPos = graphicsTransform.position;
            }
        }

        // Attachments are drawn when pending, when visible, or on the frame the instance was set,
        // where Game.time still equals creationTime.
        if (_isPendingToRender || meshRenderer.isVisible || Game.time == creationTime)
        {
            RenderAttachments();
        }
    }

    /// <summary>
    /// Without a curve, the box-to-scene curve is used. The lerp starts from the current transform,
    /// and UpdateLerpTarget can move its end position while it runs. DisablePhysics stops
    /// simulation only away from always-on stations, and Update re-enables it when the lerp ends.
    /// </summary>
    public void LerpIntoScene(Vector3 targetPos, Quaternion targetRotation, Vector3 targetScale, NormalizedVector3AnimationCurve animationCurve = null)
    {
        _lerpAnimationTime = 0;
        if (animationCurve == null)
        {
            animationCurve = RootBehaviour<Game>.Instance.animationCurveHub.food.lerpToSceneFromBoxTRSCurve;
        }
        _lerpFoodTRSCurve = animationCurve;

        _lerpAnimationDuration = _lerpFoodTRSCurve.Duration();

        _lerpStartPos = transform.position;
        _lerpStartRot = transform.rotation;
        _lerpStartScale = transform.localScale;
        _lerpEndPos = targetPos;
        _lerpEndRot = targetRotation;
        _lerpEndScale = targetScale;

        DisablePhysics();
    }

    /// <summary>
    /// True on Cutting, FoodShaping and HotPlate stations, and also when no station is set.
    /// </summary>
    private bool IsAllwaysOnPhysicsStation()
    {
        var station = _stationManager.station;
        if (station != null)
        {
            return station.type == StationType.Cutting
                || station.type == StationType.FoodShaping
                || station.type == StationType.HotPlate;
        }

        return true;
    }

    /// <summary>
    /// With the flag set, the body becomes kinematic but stays simulated. Without it, simulation
    /// stops only off always-on stations, and on those nothing changes.
    /// </summary>
    public void DisablePhysics(bool disableMakingKinematic = false)
    {
        if (disableMakingKinematic)
        {
            foodRigidbody.isKinematic = true;
        }
        else if (!IsAllwaysOnPhysicsStation())
        {
            foodRigidbody.simulated = false;
        }
    }

    public void EnablePhysics()
    {
        foodRigidbody.simulated = true;
        foodRigidbody.isKinematic = false;
    }

    /// <summary>
    /// Drag is replaced by the instance base plus the given extra, not accumulated.
    /// </summary>
    public void UpdateDrag(float linearDrag, float angularDrag)
    {
        foodRigidbody.drag = foodInstance.linearDragBase + linearDrag;
        foodRigidbody.angularDrag = foodInstance.angularDragBase + angularDrag;
    }

    /// <summary>
    /// Update and GetPhysicsPlaneOffset read these on later frames.
    /// </summary>
    public void UpdatePhysicsPlane(Plane physicsPlane, bool depthFakePhysicsEnabled)
    {
        _physicsPlane = physicsPlane;
        _depthFakePhysicsEnabled = depthFakePhysicsEnabled;
    }

    public void DisableInteractions()
    {
        _isDraggable = false;

        foodRigidbody.isKinematic = true;
    }

    public void EnableInteractions()
    {
        _isDraggable = true;

        foodRigidbody.isKinematic = false;
    }

    public bool IsDraggable()
    {
        return _isDraggable;
    }

    public float GetLastInteractionTime()
    {
        return _lastInteractionTime;
    }

    /// <summary>
    /// Seconds since the later of creation and the last interaction. Example: created at 10,
    /// touched at 14, now 20, gives 6.
    /// </summary>
    public float GetActiveTime()
    {
        return Time.time - (_lastInteractionTime < creationTime ? creationTime : _lastInteractionTime);
    }

    // Method used to prepare food to be moved to a new station. It enables proper positioning by setting a low gravity
    public void PrepareForStationTransition()
    {
        // Updating the interaction time also restarts the fall timing in Update and the count in
        // GetActiveTime.
        _lastInteractionTime = Time.time;
        foodRigidbody.gravityScale = 0.3f; //setting normal position, avoiding food from being pulled out of the food panel
    }

    // Method used when food entered new station
    public void MoveToNewStation()
    {
        // restoring physics
        foodRigidbody.gravityScale = _originalGravityScale;
    }

    public bool HasPhysics()
    {
        return foodRigidbody.simulated;
    }

    public bool HasDragger()
    {
        return dragger != null;
    }

    public bool IsLerping()
    {
        return _lerpAnimationTime >= 0f;
    }

    public void UpdateLerpTarget(Vector3 target)
    {
        _lerpEndPos = target;
    }

    /// <summary>
    /// Counts calls with no time window, returning true from the second call until ResetTapCount.
    /// </summary>
    public bool CheckDoubleTap()
    {
        _tapCount++;
        return (_tapCount >= 2);
    }

    public void ResetTapCount()
    {
        _tapCount = 0;
    }
}
