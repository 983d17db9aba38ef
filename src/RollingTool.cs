/*
 * Turns stacked sheet layers on a rolling area into a single rolled food, driven by one touch that
 * drags a spring-simulated roll position across the mat. `OnTouchStart` collects the foods under
 * the roller, picks a cone or cylinder shape and enters the rolling state. `OnTouchUpdate` turns
 * the drag into a target position. `Tick` chases that target with a rate-limited spring and feeds
 * the result to the active shape each frame. On release the roll either completes or rolls back;
 * completing ends in `Bake`, which builds the combined food with extruded inside contents and
 * animates it to an end pose. Every touch also leaves a pressure point that ramps up and decays,
 * and all of this shares `_rollStatus` as a state machine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// `Init` must run before `Tick` or any touch callback, because it caches bounds, planes and curves
/// and registers `OnTouch` with `SimplyTouch`.
/// </summary>
public class RollingTool : Tool
{
    /// <summary>
    /// Stored on the baked `FoodInstance` and passed to the collider hull lookup, so it is public;
    /// `None` is set by `Reset` between rolls.
    /// </summary>
    public enum RollShape
    {
        /// <summary>No shape selected</summary>
        None,
        /// <summary>Cylinder shape selected</summary>
        Cylinder,
        /// <summary>Cone shape selected</summary>
        Cone
    }

    /// <summary>
    /// Transitions in the code: `None` to `Rolling` on touch start, then `Completing` or `Rollback`
    /// on release; `Completing` ends in `Bake` (`Completed`), which returns to `None` after the
    /// finish move or `TriggerFinnishedRollJumpDown`. `Rollback` returns to `None`, and
    /// `DoRollAnimation` runs `None` to `Animating` to `None`.
    /// </summary>
    private enum RollStatus
    {
        None,
        Rolling,
        Completing,
        Rollback,
        Completed,
        Animating
    }

    /// <summary>
    /// Orders ingredients by descending volume of their display mesh's bounding box, so the largest
    /// comes first.
    /// </summary>
    private class RollIngredientComparer : IComparer<RollIngredient>
    {
        public int Compare(RollIngredient x, RollIngredient y)
        {
            // The volume uses the mesh's own bounds, so the food's transform scale is not counted.
            // Example: sizes 2x1x1 and 1x1x1 give 2 and 1, and the first sorts earlier.
            Bounds bX = x.food.foodInstance.displayMesh.bounds;
            float cX = bX.size.x * bX.size.y * bX.size.z;
            Bounds bY = y.food.foodInstance.displayMesh.bounds;
            float cY = bY.size.x * bY.size.y * bY.size.z;
            if (cX > cY)
            {
                return -1;
            }
            else if (cX < cY)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }

    [Header("Rolling Area")] 
    public RollingArea rollingArea;

    [Header("Shapes")] 
    public CylinderRollShape cylinderRollShape;
    public ConeRollShape coneRollShape;
    
    /// <summary>
    /// Spring tuning for the rolling state: `rollSpeed` is how many local units per second the
    /// spring target may move toward the touch target; the other two are stiffness and per-second
    /// damping of the spring that follows it.
    /// </summary>
    [Header("Rolling")] 
    public float rollSpeed = 2f;
    public float rollSpingStrenght = 50f;
    public float rollSpringDrag = 10f;

    [Header("Audio")] 
    public RollingAudioController audioController;
    
    [Header("Hint")] 
    public bool doIdleHints;
    public bool doStartHint;

    /// <summary>
    /// Chosen at touch start and reset to `None` by `Reset`; `GetCurrentShape` maps `None` to the
    /// cylinder.
    /// </summary>
    private RollShape _currentRollShape;
    private RollStatus _rollStatus;
    /// <summary>
    /// Hull paths last generated for a baked roll in `CreateFoodInstance`.
    /// </summary>
    private List<Vector2[]> _colliderPaths;
    
    /// <summary>
    /// A press that landed on a food while no roll touch was active. It is held back until it
    /// slides, outlasts a tap or is released, and only the first such press per frame is captured.
    /// </summary>
    private STTouch _holdOutTouch;
    private Food _touchedFood;

    /// <summary>
    /// The single touch that drives the roll; further touches only add pressure points.
    /// </summary>
    private STTouch _touch;
    /// <summary>
    /// True when the touch that started the roll hit the touch bounds. Together with completion, it
    /// decides whether the rolling touch-end sound plays.
    /// </summary>
    private bool _havePlayerTouchStart;

    /// <summary>
    /// Cached from the touch collider in `Init`, after which the collider is disabled, so only
    /// these bounds are used for ray tests and clamping.
    /// </summary>
    private Bounds _touchBounds;

    private Bounds _rollerBounds;
    private Vector3[] _rollerCorners;
    /// <summary>
    /// Full width and height of the roller bounds, used as the overlap box when collecting
    /// ingredients.
    /// </summary>
    private Vector2 _roller2DBox;

    /// <summary>
    /// Per-layer snapshot built by `GetRollingData`. It is rebuilt only when the layers changed and
    /// is otherwise reused across rolls.
    /// </summary>
    private RollingDataContainer _rollingData;
    /// <summary>
    /// Roll positions are local to `_origPosRot`. `_rollPos` is the spring-simulated point given to
    /// the shape, `_targetRollPos` comes from the touch, and `_targetSpringPos` is a rate-limited
    /// chase of it. `_anchoredRollPos` is the base the touch response is added to, and
    /// `_touchStartPos` is where the drag began.
    /// </summary>
    private Vector3 _rollPos;
    private Vector3 _targetRollPos;
    private Vector3 _targetSpringPos;
    private Vector3 _rollSpringVelocity;
    private Vector3 _anchoredRollPos;
    private Vector3 _touchStartPos;

    /// <summary>
    /// World plane through the roll root facing its up axis; the local version is the y-up plane at
    /// the origin.
    /// </summary>
    private Plane _surfacePlane;
    private Plane _surfaceLocalPlane;

    private AnimationCurve _rollingProgressCurve;

    /// <summary>
    /// Longest of the click-finish scale and rotation curves, computed in `Init`.
    /// </summary>
    private float _rollClickFinnishDuration;
    
    /// <summary>
    /// Seconds the touch target has stayed at near-full completion with the spring settled; 0.2 s
    /// of it switches to the fast click pull.
    /// </summary>
    private float _rollClickTime = -1;
    /// <summary>
    /// A negative value means the click-finish animation is idle; otherwise it holds seconds into
    /// that animation and is copied into `_rollingData` each `Tick`.
    /// </summary>
    private float _rollClickFinnishTime = -1;
    /// <summary>
    /// Set when the click-finish animation ends, so it cannot restart until the pull drops below
    /// the click threshold.
    /// </summary>
    private bool _rollClickFinnishReset;
    private bool _isPulling;
    private AnimationCurve _rollFinniehedMoveRotationCurve;
    private Vector3AnimationCurve _rollFinniehedMoveRotationOffsetCurve;
    private AnimationCurve _rollFinniehedMovePositionCurve;
    private AnimationCurve _rollFinniehedMoveJumpCurve;
    private float _rollFinnishedAnimationDuration;
    /// <summary>
    /// A negative value means no finish move is running; otherwise it holds seconds into moving the
    /// baked roll from `_startPosRot` to `_targetPosRot`.
    /// </summary>
    private float _rollFinnishedTime = -1;
    private TransformState _origPosRot;
    private TransformState _startPosRot;
    private TransformState _targetPosRot;

    private List<RollIngredient> _rollIngredients;
    /// <summary>
    /// Sized to `MAX_FOODS_IN_ROLL`; only indices below the clamped ingredient count are written.
    /// </summary>
    private FoodBlueprint[] _foodsInRoll = new FoodBlueprint[3];
    
    /// <summary>
    /// One entry per touch started on the tool, kept after release until its release fade finishes.
    /// </summary>
    private List<RollingPressurePoint>_pressurePoints;
    private AnimationCurve _pressureStart;
    private AnimationCurve _pressureRelease;
    private AnimationCurve _pressureLoop;
    private float _pressureStartDuration;
    private float _pressureReleaseDuration;
    
    private AnimationCurve _rollAnimationCurve;
    private float _rollAnimationTime;
    private float _rollAnimationDuration;
    private Vector3 _rollAnimationStart;
    private Vector3 _rollAnimationEnd;
    private Food _lastCompletedRoll;

    /// <summary>
    /// Seconds left until the next idle hint check while nothing is rolling.
    /// </summary>
    private float _rollAnimationCountDown;

    private bool _firstTimeOpen = true;
    /// <summary>
    /// Sheet types whose use is reported to `Tracking` once per matching layer when a roll is
    /// baked.
    /// </summary>
    private List<FoodType> _foodTypesTracker = new List<FoodType>
    {
        FoodType.NORI_SHEET, FoodType.LEAF_SHEET, FoodType.BREAD_SHEET, FoodType.TOFU_SHEETS
    };
    
    /// <summary>
    /// Caps how many ingredients are extruded inside a roll; any extra are only remembered by the
    /// roll.
    /// </summary>
    private const int MAX_FOODS_IN_ROLL = 3;
    private const float ROLLBACK_THRESHOLD = 0.5f;
    /// <summary>
    /// `ROLL_CLICK` is the completion above which pulling starts and a release completes the roll.
    /// `ROLL_CLICK_REALSEASE` is the touch-target completion needed to build up click time.
    /// </summary>
    private const float ROLL_CLICK = 0.8f;
    private const float ROLL_CLICK_REALSEASE = 0.99f;
    private const float ROLL_TOOL_ANIMATION_COUNTDOWN = 5f;

    /// <summary>
    /// Anything other than `Cone` falls through to the cylinder, so idle calls such as
    /// `GetLimitLevel` and `MoveHidingQuad` query the cylinder.
    /// </summary>
    private IRollShape GetCurrentShape()
    {
        switch (_currentRollShape)
        {
            case RollShape.Cone:
                return coneRollShape;
            case RollShape.Cylinder:
            default:
                return cylinderRollShape;
        }
    }

    /// <summary>
    /// When set to a value other than `Default`, it overrides the majority vote of ingredient
    /// shapes in `CreateInsideRollContents`.
    /// </summary>
    [NonSerialized] private FoodExtrusionFoodShapeType _debugShape = default;

    /// <summary>
    /// Parallel arrays: one counter for each value of the shape enum, filled from `Enum.GetValues`
    /// in `Init`.
    /// </summary>
    private int[] _shapeCounters;
    private FoodExtrusionFoodShapeType[] _shapes;

    private Transform rollRoot => rollingArea.rollRoot;

    /// <summary>
    /// Captures, per layer index, the renderer, filter, live mesh, original mesh values and
    /// original local transform. This lets `ResetMeshes` undo shape deformation. Index 0 is the
    /// base layer used as the roll's main mesh later.
    /// </summary>
    private RollingDataContainer GetRollingData(List<RollLayerObject> rollingLayers)
    {
        MeshRenderer[] layersRenderers = new MeshRenderer[rollingLayers.Count];
        MeshFilter[] layersFilters = new MeshFilter[rollingLayers.Count];
        Mesh[] layersMeshes = new Mesh[rollingLayers.Count];
        MeshValues[] layersOrigValues = new MeshValues[rollingLayers.Count];
        TransformState[] layersOrigPosRot = new TransformState[rollingLayers.Count];

        for (int i = 0; i < rollingLayers.Count; i++)
        {
            RollLayerObject layerObject = rollingLayers[i];
            RollLayerBlueprint layerBlueprint = layerObject.rollLayerBlueprint;

            layersRenderers[i] = layerObject.layerRenderer;
            layersFilters[i] = layerObject.layerFilter;
            layersMeshes[i] = layerObject.GetMesh();
            layersOrigValues[i] = layerBlueprint.GetMeshValues();
            layersOrigPosRot[i] = new TransformState(layerObject.layerFilter.transform.localPosition,
                layerObject.layerFilter.transform.localRotation);
        }

        // Also carries the root, its starting pose, roller bounds, roller corners and both surface
        // planes, so shapes read all geometry from one object.
        RollingDataContainer rollingData = new RollingDataContainer(
            rollRoot,
            _origPosRot,
            rollingArea.GetRollBounds(),
            _rollerCorners,
            _surfacePlane,
            _surfaceLocalPlane,
            layersRenderers,
            layersFilters,
            layersMeshes,
            layersOrigPosRot,
            layersOrigValues
        );

        return rollingData;
    }

    public override void Init()
    {
        base.Init();
        // Captured before anything moves the root; all local roll positions and the final pose
        // correction are measured against this pose.
        _origPosRot = new TransformState
        {
            position = rollRoot.position,
            rotation = rollRoot.rotation
        };
        
        // The bounds are read before disabling the collider, since reading them afterwards would
        // not reflect the collider's extent.
        _touchBounds = rollingArea.touchCollider.bounds;
        rollingArea.touchCollider.enabled = false;

        _rollerBounds = rollingArea.GetRollBounds();
        _rollerCorners = RollingUtils.GetRollerCorners(rollingArea, rollRoot);
        // Extents are half sizes; doubling gives the full box. Example: extents 0.4 by 0.3 give a
        // 0.8 by 0.6 box.
        _roller2DBox = new Vector2(_rollerBounds.extents.x * 2, _rollerBounds.extents.y * 2);

        _surfacePlane = new Plane(rollRoot.up, rollRoot.position);
        _surfaceLocalPlane = new Plane(Vector3.up, Vector3.zero);

        _rollingProgressCurve = Game.Instance.animationCurveHub.rollTool.rollingProgressCurve;

        // Each animation duration is the longest of the curves it plays, so no curve is cut short.
        _rollClickFinnishDuration = Mathf.Max(
            Game.Instance.animationCurveHub.rollTool.rollClickFinnishedScaleCurve.Duration(),
            Game.Instance.animationCurveHub.rollTool.rollClickFinnishedRotationCurve.Duration()
        );

        _rollFinniehedMoveRotationCurve =
            Game.Instance.animationCurveHub.rollTool.rollFinniehedMoveRotationCurve;
        _rollFinniehedMoveRotationOffsetCurve =
            Game.Instance.animationCurveHub.rollTool.rollFinniehedMoveRotationOffsetCurve;
        _rollFinniehedMovePositionCurve =
            Game.Instance.animationCurveHub.rollTool.rollFinniehedMovePositionCurve;
        _rollFinniehedMoveJumpCurve =
            Game.Instance.animationCurveHub.rollTool.rollFinniehedMoveJumpCurve;
        _rollFinnishedAnimationDuration = Mathf.Max(
            _rollFinniehedMoveRotationCurve.Duration(),
            _rollFinniehedMoveRotationOffsetCurve.Duration(),
            _rollFinniehedMovePositionCurve.Duration(),
            _rollFinniehedMoveJumpCurve.Duration()
        );

        _startPosRot = new TransformState();
        _targetPosRot = new TransformState();

        cylinderRollShape.Init();
        coneRollShape.Init();

        _rollIngredients = new List<RollIngredient>();

        _pressurePoints = new List<RollingPressurePoint>();
        _pressureStart = Game.Instance.animationCurveHub.rollTool.pressureStart;
        _pressureRelease = Game.Instance.animationCurveHub.rollTool.pressureRelease;
        _pressureLoop = Game.Instance.animationCurveHub.rollTool.pressureLoop;

        _pressureStartDuration = _pressureStart.Duration();
        _pressureReleaseDuration = _pressureRelease.Duration();

        // Routes raw touch lists to `OnTouch` at `SUPER_STATION` priority, in addition to the
        // station touch callbacks.
        SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.SUPER_STATION);

        _rollAnimationCurve = Game.Instance.animationCurveHub.rollTool.rollAnimationCurve;
        _rollAnimationDuration = _rollAnimationCurve.Duration();

        // Enumerates every shape enum value so the majority vote can count by array index.
        _shapes = (FoodExtrusionFoodShapeType[])Enum.GetValues(typeof(FoodExtrusionFoodShapeType));
        _shapeCounters = new int[_shapes.Length];
    }

    public override void Tick()
    {
        base.Tick();

        // Pressure points update in every state, so released touches keep fading after a roll
        // ends.
        UpdatePressurePoints();

        if (_rollStatus == RollStatus.Rolling)
        {
            float deltaTime = Game.clampedDeltaTime;
            Vector3 dragVector = _targetRollPos - _targetSpringPos;

            // Moves the spring target toward the touch target by at most `rollSpeed` per second
            // without overshooting. Example: `rollSpeed` 2 and delta 0.02 allow 0.04; with 0.01
            // left, the step is clamped to 0.01.
            Vector3 newTargetSpringPos = _targetSpringPos +
                                         Vector3.ClampMagnitude(
                                             dragVector.normalized * deltaTime * rollSpeed,
                                             dragVector.magnitude);

            // Completion is sampled both at the candidate spring target and at the touch target,
            // to detect a pull beyond the click threshold.
            float cRate = GetCurrentShape().GetCompletionRate(_rollingData, newTargetSpringPos);
            float cRateTouch = GetCurrentShape().GetCompletionRate(_rollingData, _targetRollPos);

            _isPulling = false;
            
            Vector3 tempTargetSpringPos = _targetSpringPos;
            bool isClick = false;
            // Pulling: the candidate is past 0.8 and the touch is at least as far. In this branch
            // the spring target does not take the normal step, so it waits for the click.
            if (cRate > ROLL_CLICK && cRateTouch >= cRate)
            {
                _isPulling = true;
                if (cRateTouch >= ROLL_CLICK_REALSEASE)
                {
                    // Click time builds up only while the roll position has settled within 0.05 of
                    // the spring target. It uses unclamped frame time, unlike the spring.
                    if (Vector3.Distance(_rollPos, _targetSpringPos) < 0.05f)
                    {
                        _rollClickTime += Time.deltaTime;
                    }

                    // After 0.2 s, the spring target advances at five times the normal speed, and
                    // the click-finish animation starts once unless its reset latch is set.
                    if (_rollClickTime > 0.2f)
                    {
                        _targetSpringPos +=
                            Vector3.ClampMagnitude(
                                dragVector.normalized * deltaTime * rollSpeed * 5,
                                dragVector.magnitude);
                        isClick = true;

                        if (_rollClickFinnishTime < 0 &&
                            !_rollClickFinnishReset)
                        {
                            _rollClickFinnishTime = 0;
                        }
                    }
                }
                else
                {
                    _rollClickTime = 0;
                }
            }
            else
            {
                // Outside the pull zone, click time clears, the finish latch is released for the
                // next pull, and the target takes the normal rate-limited step.
                _rollClickTime = 0;
                if (_rollClickFinnishReset)
                {
                    _rollClickFinnishReset = false;
                    _rollClickFinnishTime = -1f;
                }

                _targetSpringPos = newTargetSpringPos;
            }

            float rate = GetCurrentShape().GetCompletionRate(_rollingData, _targetSpringPos);
            // A negative rate means the target went behind the roll start, so the target from
            // before this frame is restored.
            if (rate < 0)
            {
                _targetSpringPos = tempTargetSpringPos;
            }
            else if (rate >= 1f)
            {
                // At full completion, the target is pinned to the shape's end point. It is then
                // eased up to 0.1 further along the drag by a curve of how far the touch still is
                // from the target.
                Vector3 temp = GetCurrentShape().GetEndPos(_rollingData, _targetSpringPos);
                Vector3 hidden = temp + (dragVector.normalized * 0.1f);
                float distance = Vector3.Distance(_targetSpringPos, _targetRollPos);
                float s = Game.Instance.animationCurveHub.rollTool.rollPullDistanceCurve.Evaluate(distance);
                _targetSpringPos = Vector3.Lerp(temp, hidden, s);
            }

            Vector3 springVector = _targetSpringPos - _rollPos;

            // A click uses fixed, stiffer values (damping 15, strength 200) so the roll snaps
            // closed. Otherwise damping removes `min(1, dt*drag)` of the velocity, e.g. 20% at
            // `dt` 0.02 and drag 10.
            if (isClick)
            {
                _rollSpringVelocity -= _rollSpringVelocity * Mathf.Min(1f, deltaTime * 15);
                _rollSpringVelocity += springVector * (200 * deltaTime);
            }
            else
            {
                _rollSpringVelocity -= _rollSpringVelocity * Mathf.Min(1f, deltaTime * rollSpringDrag);
                _rollSpringVelocity += springVector * (rollSpingStrenght * deltaTime);
            }

            // The per-frame step is capped at 50 units to bound jumps on long frames.
            _rollPos += Vector3.ClampMagnitude(_rollSpringVelocity * deltaTime, 50);

            _pressurePoints = GetPressurePoints();

            GetCurrentShape().RollTouchUpdate(_rollingData, _rollIngredients, _pressurePoints, _rollPos);

            // Rolling sound follows spring speed only once the roll has advanced past its start.
            if (rate > 0)
            {
                audioController.RollingTouchUpdate(_rollSpringVelocity.magnitude);
            }

            // Editor-only rays: red for the spring target, blue for the anchor, green for the
            // simulated roll position.
            Debug.DrawRay(_rollingData.rollingRoot.TransformPoint(_targetSpringPos), Vector3.forward, Color.red);
            Debug.DrawRay(_rollingData.rollingRoot.TransformPoint(_anchoredRollPos), Vector3.forward, Color.blue);
            Debug.DrawRay(_rollingData.rollingRoot.TransformPoint(_rollPos), Vector3.forward, Color.green);
        }
        else if (_rollStatus == RollStatus.Completing)
        {
            // The shape animates the remaining roll on its own and reports when done, which leads
            // to `Bake`.
            bool done = GetCurrentShape().RollCompletingUpdate(
                _rollingData,
                _rollIngredients,
                _pressurePoints,
                Game.clampedDeltaTime);

            if (done)
            {
                Bake();
            }
        }
        else if (_rollStatus == RollStatus.Rollback)
        {
            // The shape unrolls on its own. When it is done, the tool returns to idle and `Reset`
            // restores meshes and releases the ingredients.
            bool done = GetCurrentShape().RollRollbackUpdate(
                _rollingData,
                _rollIngredients,
                _pressurePoints,
                Game.clampedDeltaTime);

            if (done)
            {
                _rollStatus = RollStatus.None;
                Reset();
            }
        }
        else if (_rollStatus == RollStatus.Animating)
        {
            // Idle demo roll: position eases from a random edge point to the shape's end point
            // along `_rollAnimationCurve`.
            _rollAnimationTime += Game.clampedDeltaTime;
            float rate = _rollAnimationCurve.Evaluate(_rollAnimationTime);

            _rollPos = Vector3.Lerp(_rollAnimationStart, _rollAnimationEnd, rate);

            GetCurrentShape().RollTouchUpdate(_rollingData, _rollIngredients, _pressurePoints, _rollPos);

            if (_rollAnimationTime > _rollAnimationDuration)
            {
                _rollStatus = RollStatus.None;
                _rollAnimationTime = -1;
                Reset();
            }
        }
        else if (_rollStatus == RollStatus.None)
        {
            // Every `ROLL_TOOL_ANIMATION_COUNTDOWN` seconds while idle, a layer hint fires, but
            // only if the mat has no layers.
            if (doIdleHints)
            {
                _rollAnimationCountDown -= Time.deltaTime;

                if (_rollAnimationCountDown < 0)
                {
                    _rollAnimationCountDown = ROLL_TOOL_ANIMATION_COUNTDOWN;

                    if (!rollingArea.HaveLayers())
                    {
                        rollingArea.TriggerLayerHint();
                    }
                }
            }
        }

        // Finish move of the baked roll, run outside the status chain. Unclamped lerps let curves
        // overshoot; a jump offset along the surface normal and an extra Euler rotation offset are
        // added.
        if (_rollFinnishedTime >= 0f)
        {
            float oldT = _rollFinnishedTime;
            _rollFinnishedTime += Time.deltaTime;
            float posRate = _rollFinniehedMovePositionCurve.Evaluate(_rollFinnishedTime);

            float rotRate = _rollFinniehedMoveRotationCurve.Evaluate(_rollFinnishedTime);

            Vector3 pos = Vector3.LerpUnclamped(_startPosRot.position, _targetPosRot.position, posRate);
            pos += _surfacePlane.normal * _rollFinniehedMoveJumpCurve.Evaluate(_rollFinnishedTime);

            Quaternion rot = Quaternion.LerpUnclamped(_startPosRot.rotation, _targetPosRot.rotation, rotRate);
            Quaternion newLocalRot = Quaternion.Euler(_rollFinniehedMoveRotationOffsetCurve.Evaluate(_rollFinnishedTime));
            rot *= newLocalRot;

            if (_lastCompletedRoll != null)
            {
                _lastCompletedRoll.transform.SetPositionAndRotation(pos, rot);
            }

            // At the end, the roll gets physics back and the tool goes idle;
            // `TriggerFinnishedRollJumpDown` can end this early.
            if (_rollFinnishedTime >= _rollFinnishedAnimationDuration)
            {
                if (_lastCompletedRoll != null)
                {
                    _lastCompletedRoll.EnablePhysics();
                }

                _rollFinnishedTime = -1f;
                _rollStatus = RollStatus.None;
            }
        }

        // Advances the click-finish timer. When it passes its duration, it goes idle and sets the
        // latch that blocks a restart during the same pull.
        if (_rollClickFinnishTime >= 0f)
        {
            _rollClickFinnishTime += Time.deltaTime;
            {
                if (_rollClickFinnishTime >= _rollClickFinnishDuration)
                {
                    _rollClickFinnishTime = -1f;
                    _rollClickFinnishReset = true;
                }
            }
        }

        if (_rollingData != null)
        {
            // Shapes read this value from the shared data to play their click-finish effect.
            _rollingData.clickFinnishTime = _rollClickFinnishTime;
        }

        MoveHidingQuad();
        
        // The driving touch is also checked here for release, so an end is handled even if no end
        // callback arrived this frame.
        if (_touch != null && _touch.State == STTouchState.Release)
        {
            _OnTouchEnd(_touch, Time.deltaTime);
        }
    }

    /// <summary>
    /// The start hint plays at most once per tool instance; every open delays the first idle hint
    /// by 10 s.
    /// </summary>
    public void RollingToolStationStart()
    {
        if (_firstTimeOpen)
        {
            if (doStartHint)
            {
                rollingArea.TriggerStartHint();
            }

            _firstTimeOpen = false;
        }

        _rollAnimationCountDown = 10f;
    }

    /// <summary>
    /// Any other food entering the scene mid-roll aborts the roll; the freshly baked roll is
    /// excluded so its own creation does not trigger this.
    /// </summary>
    public void FoodAddedToTheScene(Food food)
    {
        if (_rollStatus == RollStatus.Rolling && food != _lastCompletedRoll)
        {
            TriggerRollback(false);
        }
    }

    /// <summary>
    /// From any active state except idle and `Completed`, switches to `Rollback`, fades the driving
    /// touch's pressure quickly and plays the unroll sound. `releaseFoodPieces` hands ingredients
    /// back to physics in every state.
    /// </summary>
    public void TriggerRollback(bool releaseFoodPieces = false)
    {
        if (_rollStatus != RollStatus.None && _rollStatus != RollStatus.Completed)
        {
            _rollStatus = RollStatus.Rollback;

            if (_touch != null)
            {
                RemoveRollingPressure(_touch, true);
            }

            _touch = null;
            audioController.Unroll();
        }

        if (releaseFoodPieces)
        {
            ResetRollIngredients();
        }
    }

    /// <summary>
    /// Cuts the finish move short: physics is enabled if missing, the move timer is cleared, a
    /// `Completed` tool returns to idle, and the roll goes to a temporal tray that is then opened.
    /// </summary>
    public void TriggerFinnishedRollJumpDown()
    {
        if (_lastCompletedRoll != null)
        {
            if (!_lastCompletedRoll.HasPhysics())
            {
                _lastCompletedRoll.EnablePhysics();
            }

            _rollFinnishedTime = -1;
            if (_rollStatus == RollStatus.Completed)
            {
                _rollStatus = RollStatus.None;
            }

            _foodManager.PassFoodToTray(_lastCompletedRoll, TrayPlateType.Temporal);
            Game.Instance.trayManager.Open();
        }
    }

    /// <summary>
    /// Raw touch handler. It only captures a food press when no roll touch or held press exists and
    /// the mat has layers; otherwise it just resolves a press already held.
    /// </summary>
    private void OnTouch(List<STTouch> touches)
    {
        if (_touch == null && _holdOutTouch == null)
        {
            if (rollingArea.HaveLayers())
            {
                for (int i = 0; i < touches.Count; i++)
                {
                    STTouch touch = touches[i];
                    if (touch.State == STTouchState.Press)
                    {
                        Food f = _foodManager.TouchToFood(touch);
                        if (f != null && _holdOutTouch == null)
                        {
                            touch.Used = true;
                            _holdOutTouch = touch;
                            _touchedFood = f;
                        }
                    }
                }
            }
        }

        if (_holdOutTouch != null)
        {
            // A slide hands the touch to the station path. A hold longer than a tap, or a release
            // that counted as a tap, starts dragging the touched food instead. A release that is
            // not a tap drops it.
            if (_holdOutTouch.Slided)
            {
                STTouch localTouch = _holdOutTouch;
                _holdOutTouch = null;
                _touchedFood = null;
                OnTouchPassedFromElsewhere(localTouch, Time.deltaTime);
            }
            else if (Time.time - _holdOutTouch.StartTime > STTouch.timeForTap)
            {
                // The fields are copied to locals and cleared before the hand-off, so the callee
                // cannot see this tool still holding the touch.
                Food localTouchedFood = _touchedFood;
                _touchedFood = null;
                STTouch localTouch = _holdOutTouch;
                _holdOutTouch = null;

                Game.Instance.foodDraggerController.StartFoodDraggingFromElsewhere(localTouchedFood.foodInstance,
                    localTouch);
            }
            else if (_holdOutTouch.State == STTouchState.Release)
            {
                if (_holdOutTouch.Tapped)
                {
                    Game.Instance.foodDraggerController.StartFoodDraggingFromElsewhere(_touchedFood.foodInstance,
                        _holdOutTouch);
                }

                _touchedFood = null;
                _holdOutTouch = null;
            }
        }
    }

    public override bool IsInterestedInMultiTouch(STTouch touch)
    {
        return base.IsInterestedInMultiTouch(touch) && gameObject.activeSelf;
    }

    /// <summary>
    /// Accepts a station touch only while active, when its ray hits the cached touch bounds and the
    /// sheet dispenser does not own it.
    /// </summary>
    public override bool IsInterestedInReceivingTouchFromStation(STTouch touch)
    {
        return gameObject.activeSelf && _touchBounds.IntersectRay(touch.ToRay()) &&
               !rollingArea.sheetDispenser.IsUsingTouch(touch);
    }

    /// <summary>
    /// Callers only pass the driving touch, which is what gets projected. The touch is clamped into
    /// the touch bounds, and its offset from the drag start keeps its direction. Its length is
    /// remapped by the progress curve and scaled by a curve of the current completion.
    /// </summary>
    private Vector3 GetTouchDelta(STTouch touch)
    {
        Vector3 touchWorldPos = _touchBounds.ClosestPoint(_touch.ScreenPositionOnPlane(_surfacePlane));
        Vector3 touchLocalPos = _origPosRot.InverseTransformPoint(touchWorldPos);

        Vector3 dirVector = touchLocalPos - _touchStartPos;
        Vector3 dirVectorNormalized = dirVector.normalized;
        float distance = dirVector.magnitude;

        float dynamicRate =
            Game.Instance.animationCurveHub.rollTool.rollingProgressionCompletionCurve.Evaluate(GetCurrentShape()
                .GetCompletionRate(_rollingData));

        Vector3 responseVector = dirVectorNormalized * (dynamicRate * _rollingProgressCurve.Evaluate(distance));

        return responseVector;
    }

    /// <summary>
    /// Resets the idle hint timer. A touch wanted by the rice button goes only to it and gets no
    /// pressure point.
    /// </summary>
    public override void OnTouchStart(STTouch touch)
    {
        _rollAnimationCountDown = ROLL_TOOL_ANIMATION_COUNTDOWN;

        if (rollingArea.riceButton.IsInterestedInTouch(touch))
        {
            rollingArea.riceButton.touch = touch;
            rollingArea.riceButton.OnTouchStart(touch);
            audioController.RiceButtonTouch(touch);
            return;
        }

        // Only one driving touch at a time, and none while the rolling area reports it is in use.
        if (_touch == null && !rollingArea.IsUsing())
        {
            _touch = touch;
            _rollClickTime = 0;

            if (_rollStatus == RollStatus.None)
            {
                if (rollingArea.HaveLayers())
                {
                    _rollStatus = RollStatus.Rolling;

                    // Layer data is rebuilt only on change; otherwise the previous snapshot and
                    // its meshes are reused.
                    if (rollingArea.LayersChanged())
                    {
                        _rollingData = GetRollingData(rollingArea.GetRollLayers());
                    }

                    GetRollIngredients();
                    // The hiding roll shows the base layer's live mesh, so it follows the
                    // deformation.
                    rollingArea.rollHidingFoodRoll.sharedMesh = _rollingData.meshes[0];

                    Vector3 touchWorldPos = _touch.ScreenPositionOnPlane(_surfacePlane);
                    Vector3 rollPos = _origPosRot.InverseTransformPoint(touchWorldPos);
                    // All roll positions start at the touch point, so the first frames produce no
                    // spring motion.
                    _anchoredRollPos = _rollPos = _targetSpringPos = _touchStartPos = rollPos;

                    _rollSpringVelocity = Vector3.zero;

                    Vector3 closestWorldPoint = _rollerBounds.ClosestPoint(touchWorldPos);
                    Vector3 closestLocalPoint = _rollingData.rollingRoot.InverseTransformPoint(closestWorldPoint);
                    
                    // A touch nearest a roller corner rolls a cone; anywhere else rolls a
                    // cylinder.
                    if (RollingUtils.IsCorner(closestLocalPoint, _rollerCorners))
                    {
                        _currentRollShape = RollShape.Cone;
                    }
                    else
                    {
                        _currentRollShape = RollShape.Cylinder;
                    }
                    
                    GetCurrentShape().RollStart(_rollingData, _rollIngredients, _pressurePoints, _rollPos);
                    
                    if (_touchBounds.IntersectRay(_touch.ToRay()))
                    {
                        audioController.RollingTouchStart(_touch);
                        _havePlayerTouchStart = true;
                    }
                    else
                    {
                        _havePlayerTouchStart = false;
                    }
                }
            }

            // Measures the drag start in the rolling root's space once the roll is active.
            if (_rollStatus == RollStatus.Rolling)
            {
                Vector3 touchWorldPos = _touch.ScreenPositionOnPlane(_surfacePlane);
                Vector3 touchLocalPos = _rollingData.rollingRoot.InverseTransformPoint(touchWorldPos);
                _touchStartPos = touchLocalPos;
            }
        }

        // Every non-rice-button touch adds a pressure point, even when it does not drive the roll.
        AddRollingPressure(touch);
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        if (rollingArea.riceButton.touch == touch)
        {
            rollingArea.riceButton.OnTouchUpdate(touch);
            audioController.RiceButtonUpdate();
        }
        else if (touch == _touch && _rollStatus == RollStatus.Rolling)
        {
            // The target is the anchor plus the shaped drag response, and `Tick` chases it.
            Vector3 response = GetTouchDelta(touch);
            _targetRollPos = _anchoredRollPos + response;
        }
    }

    public override void OnTouchEnd(STTouch touch)
    {
        if (rollingArea.riceButton.touch == touch)
        {
            rollingArea.riceButton.OnTouchEnd(touch);
            rollingArea.riceButton.touch = null;
            audioController.RiceButtonTouchEnd(touch);
        }
        
        if (touch == _touch)
        {
            if (_rollStatus == RollStatus.Rolling)
            {
                Vector3 response = GetTouchDelta(touch);
                // The decision uses the spring-simulated position, not the raw touch. Example:
                // completion 0.85 completes the roll. Completion 0.5 without click time or pulling
                // rolls back, and 0.2 or less does so silently.
                float completion = GetCurrentShape().GetCompletionRate(_rollingData, _rollPos);

                //CHANGED TO FIXED VALUE BECAUSE AS IT WAS, IF YOU CLICKED A LOT, the jump could happen even when
                //you didn't want to. Now it requieres an actual pull
                if (completion >= ROLL_CLICK || _rollClickTime > 0 || _isPulling)
                {
                    _rollStatus = RollStatus.Completing;
                }
                else if (completion < ROLL_CLICK)
                {
                    _rollStatus = RollStatus.Rollback;
                    if (completion > 0.2f)
                    {
                        audioController.Unroll();
                    }
                }
                else if (completion <= 0)
                {
                    Reset();
                }
                else
                {
                    _anchoredRollPos += response;
                }

                // The end sound plays if the touch started on the mat or the roll had advanced.
                if (_havePlayerTouchStart || completion > 0f)
                {
                    audioController.RollingTouchEnd(_touch);
                }

                _havePlayerTouchStart = false;
            }

            _touch = null;
        }

        // Any touch that ends, driving or not, begins its pressure release fade.
        RemoveRollingPressure(touch);
    }

    /// <summary>
    /// Called when the completing animation reports done. The shape bakes its final geometry and
    /// returns an offset that shifts the roll's end pose; the finish move then starts from the new
    /// food's current transform.
    /// </summary>
    private void Bake(RollConfiguration rollConfiguration = null)
    {
        _touch = null;
        _rollStatus = RollStatus.Completed;

        Vector3 dif = GetCurrentShape().Bake(_rollingData, _rollIngredients);
        _rollFinnishedTime = 0;
        rollingArea.PlaySmoke(rollingArea.rollAreaPivot.position);

        _lastCompletedRoll = CreateFoodInstance(rollConfiguration);
        // Physics stays off while the finish move in `Tick` drives the transform.
        _lastCompletedRoll.DisablePhysics();

        _startPosRot.SetPositionAndRotation(_lastCompletedRoll.transform);
        _targetPosRot.SetPositionAndRotation(rollingArea.rollEndRotation.position + dif,
            rollingArea.rollEndRotation.rotation);

        audioController.RollingFinished();

        Reset();
    }

    /// <summary>
    /// Clears both shapes, hands any collected ingredients back to physics and restores layer
    /// meshes and the root pose.
    /// </summary>
    private void Reset()
    {
        _currentRollShape = RollShape.None;
        cylinderRollShape.Reset(_rollingData, _rollIngredients);
        coneRollShape.Reset(_rollingData, _rollIngredients);
        ResetRollIngredients();
        ResetMeshes();
    }

    public override void Deselect()
    {
        TriggerRollback();
    }

    /// <summary>
    /// Demo roll used for idle animation. It runs only from idle, starts at a random point between
    /// two adjacent roller corners pushed out by 1.5, and always uses the cylinder.
    /// </summary>
    private void DoRollAnimation()
    {
        if (_rollStatus == RollStatus.None)
        {
            if (rollingArea.LayersChanged())
            {
                _rollingData = GetRollingData(rollingArea.GetRollLayers());
            }

            int i = UnityEngine.Random.Range(0, _rollerCorners.Length);
            int j = (i + 1) % _rollerCorners.Length;
            Vector3 n = Vector3.Lerp(_rollerCorners[i], _rollerCorners[j], UnityEngine.Random.value) * 1.5f;

            Vector3 posA = n;

            _anchoredRollPos = _rollPos = _targetSpringPos = _touchStartPos = posA;

            _currentRollShape = RollShape.Cylinder;

            GetCurrentShape().RollStart(_rollingData, _rollIngredients, _pressurePoints, _rollPos);

            _rollStatus = RollStatus.Animating;

            _rollAnimationStart = posA;
            _rollAnimationEnd = GetCurrentShape().GetEndPos(_rollingData, posA);
            _rollAnimationTime = 0;
        }
    }

    /// <summary>
    /// Builds the roll: a copy of the base layer mesh becomes the main instance, and each further
    /// layer is copied and combined into it. Slice-hole flags, hull paths and inside contents are
    /// then set. Finally the ingredients are destroyed and the layers cleared.
    /// </summary>
    private Food CreateFoodInstance(RollConfiguration rollConfiguration = null)
    {
        List<RollLayerObject> recipeLayerObjects = rollingArea.GetRollLayers();

        // `RePivotMesh` is given at most one transform here, so it returns an untransformed copy
        // of each live mesh.
        FoodInstance rollInstance = CreateFoodInstance(
            recipeLayerObjects[0].rollLayerBlueprint.foodBlueprint,
            RePivotMesh(_rollingData.meshes[0], _rollingData.meshFilters[0].transform)
        );
        rollInstance.rollShape = GetCurrentShape() is ConeRollShape ? RollShape.Cone : RollShape.Cylinder;
        rollInstance.UpdateTRS(_rollingData.rollingRoot);

        for (int i = 1; i < recipeLayerObjects.Count; i++)
        {
            FoodInstance layerInstance = CreateFoodInstance(recipeLayerObjects[i].rollLayerBlueprint.foodBlueprint,
                RePivotMesh(_rollingData.meshes[i]));
            // The layer's local rotation is zeroed before copying its transform into the combined
            // instance.
            _rollingData.meshFilters[i].transform.localRotation = Quaternion.identity;
            layerInstance.UpdateTRS(_rollingData.meshFilters[i].transform);

            _foodManager.CombineFoodInstances(rollInstance, layerInstance);
        }

        bool hasInsideRoll;

        // With a configuration, the roll has a filling when its first section lists foods;
        // otherwise when ingredients were collected.
        if (rollConfiguration != null)
        {
            hasInsideRoll = rollConfiguration.rollSections[0].foods.Length > 0;
        }
        else
        {
            hasInsideRoll = _rollIngredients.Count > 0;
        }

        // With attachments, only the last attachment gets fill and offset slice holes, and only if
        // there is a filling; the roll itself gets neither.
        if (rollInstance.foodAttachments.Count > 0)
        {
            rollInstance.fillSliceHoles = false;
            rollInstance.offsetSliceHoles = false;

            for (int attachmentIndex = 0; attachmentIndex < rollInstance.foodAttachments.Count; attachmentIndex++)
            {
                FoodInstance foodInstance = rollInstance.foodAttachments[attachmentIndex].connectedPoint.ownerInstance;
                bool mustBeFilled = attachmentIndex == rollInstance.foodAttachments.Count - 1;
                if (mustBeFilled)
                {
                    mustBeFilled = hasInsideRoll;
                }

                foodInstance.fillSliceHoles = mustBeFilled;
                foodInstance.offsetSliceHoles = mustBeFilled;
            }
        }
        else
        {
            rollInstance.fillSliceHoles = hasInsideRoll;
            rollInstance.offsetSliceHoles = hasInsideRoll;
        }
        
        // Hulls come from layer 0 without rotation, matching the food's placement below.
        _colliderPaths = GenerateColider(0, false);

        rollInstance.UpdateHullPaths(_colliderPaths);

        Food food = _foodManager.CreateFood(rollInstance);
        food.transform.position = _rollingData.rollingRoot.position;
        // The rotation removes the root's starting rotation, leaving only what the roll added
        // since.
        food.transform.rotation = _rollingData.rollingRoot.rotation * Quaternion.Inverse(_origPosRot.rotation);

        CreateInsideRollContents(food, recipeLayerObjects, rollConfiguration);

        //TRACK USED FOODS
        for (int i = 0; i < _foodTypesTracker.Count; i++)
        {
            int counter = 0;
            for (int layerIndex = 0; layerIndex < recipeLayerObjects.Count; layerIndex++)
            {
                RollLayerObject recipeLayerObject = recipeLayerObjects[layerIndex];
                if (recipeLayerObject.rollLayerBlueprint.foodBlueprint.Type == _foodTypesTracker[i])
                {
                    counter++;
                }
            }

            for (int counterIndex = 0; counterIndex < counter; counterIndex++)
            {
                Tracking.RegisterFoodTypeUsage(_foodTypesTracker[i]);
            }
        }

        DisableIngredients(_rollIngredients);

        rollingArea.ClearLayers();
        Reset();

        return food;
    }

    /// <summary>
    /// Extrudes the roll's filling. Sizes come from layer thickness and ingredient count; a shape
    /// is picked from the configuration, the debug override or an ingredient majority. One
    /// extrusion per ingredient, up to three, is combined into the roll, and all of them get a
    /// shared bound.
    /// </summary>
    private void CreateInsideRollContents(Food food, List<RollLayerObject> rollLayerObjects, RollConfiguration rollConfiguration = null)
    {
        int rollRecipeLayerCount = rollLayerObjects.Count;
        float recipeLayerThickness = 0;

        for (int i = 0; i < rollLayerObjects.Count; i++)
        {
            // Each layer counts twice its height, as it wraps both sides of the filling.
            recipeLayerThickness += rollLayerObjects[i].GetLayerHeight() * 2;
        }

        float maxRecipeSize = 1f;

        ShaperTool shaperTool = (Game.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool);

        Vector3 offset = Vector3.zero;
        Quaternion rot = Quaternion.identity;

        int ingredientsInRollCount;

        if (rollConfiguration != null)
        {
            ingredientsInRollCount = rollConfiguration.rollSections[0].foods.Length;
        }
        else
        {
            ingredientsInRollCount = _rollIngredients.Count;
        }
        
        if (ingredientsInRollCount > MAX_FOODS_IN_ROLL)
        {
            ingredientsInRollCount = MAX_FOODS_IN_ROLL;
        }

        // Fewer ingredients shrink the cross-section. Example: 0 gives 0.5, 1 gives 0.667, and 3
        // or more give 1. With thickness 0.1 and 3 ingredients, `maxSize` is (1-0.1)*2*1 = 1.8.
        float n = Mathf.Min(1f, ingredientsInRollCount / 3f);
        float extrusionPlaneScale = Mathf.Lerp(0.5f, 1f, n);

        float maxSize = (maxRecipeSize - recipeLayerThickness) * 2 * extrusionPlaneScale;
        float cylinderRadius = maxSize;
        float girthScale = maxSize;
        float height = food.foodInstance.displayMesh.bounds.size.x;

        IRollShape shape = GetCurrentShape();
        bool isConeShape = shape == coneRollShape;

        // A cone replaces the sizes. `girthScale` comes from the cone's initial radius and growth,
        // weighted between 45 and 40 by thickness over 0.08. The radius and height then take fixed
        // values, and the extrusion plane is rotated and shifted to the cone's axis.
        if (isConeShape)
        {
            cylinderRadius = coneRollShape.initRadius;
            float s = 0.45f;
            girthScale = cylinderRadius + coneRollShape.radiusGrowth * s *
                         Mathf.Lerp(45, 40, recipeLayerThickness / 0.08f);

            cylinderRadius = 0.5f;
            height = 0.7f;
            rot = Quaternion.AngleAxis(-coneRollShape.GetConeRotation(),Vector3.up);
            offset.x += coneRollShape.GetConeOffset();
        }

        Matrix4x4 planeMatrix = Matrix4x4.TRS(offset, rot, Vector3.one);

        FoodExtrusionFoodShapeType rollShape = FoodExtrusionFoodShapeType.Default;

        if (rollConfiguration != null)
        {
            rollShape = rollConfiguration.rollSections[0].shapeType;
        }
        else if (_debugShape != FoodExtrusionFoodShapeType.Default)
        {
            rollShape = _debugShape;
        }
        else
        {
            // Majority vote of ingredient shapes. Ties keep the shape that reached the count
            // first, and no ingredients select the first enum value.
            for (int i = 0; i < _shapeCounters.Length; i++)
            {
                _shapeCounters[i] = 0;
            }

            int index = 0;
            int counter = 0;

            for (int i = 0; i < _rollIngredients.Count; i++)
            {
                Food ingredient = _rollIngredients[i].food;
                int shapeIndex = Array.IndexOf(_shapes, ingredient.foodInstance.shapeType);
                int count = _shapeCounters[shapeIndex];
                count += 1;
                _shapeCounters[shapeIndex] = count;

                if (count > counter)
                {
                    index = shapeIndex;
                    counter = count;
                }
            }

            rollShape = _shapes[index];
        }

        // A cylinder with ingredients first gets a plain inner filler at 35% height. Its radii are
        // the sizes divided by the plane scale minus 0.15. It is made from the roll's filling
        // instance, or the roll itself, and is destroyed when the roll is cut.
        if (!isConeShape && ingredientsInRollCount > 0)
        {
            FoodExtrusionShapeInfo shapeInfo =
                shaperTool.insideShapesInfoHub.GetShape(FoodExtrusionFoodShapeType.Default);
            Shape insideShape = shapeInfo.GetInsideShape(shaperTool.shapeCreator, 1, 0);
            float pivotShapeReScale = 1f / Mathf.Max(insideShape.bounds.size.x, insideShape.bounds.size.y);

            float r = cylinderRadius / extrusionPlaneScale - 0.15f;
            float l = girthScale / extrusionPlaneScale - 0.15f;

            FoodInstance insideFoodInstance = food.foodInstance.GetInsideFillingFoodInstance();

            if (insideFoodInstance == null)
            {
                insideFoodInstance = food.foodInstance;
            }

            if (insideFoodInstance != null)
            {
                Mesh extrudedShape = shaperTool.CreateExtrudedShape(
                    insideFoodInstance.blueprint,
                    insideFoodInstance,
                    insideShape,
                    height * 0.35f,
                    planeMatrix,
                    r,
                    0,
                    l,
                    true,
                    false,
                    true
                );

                FoodInstance extrudedFoodInstance = CreateFoodInstance(insideFoodInstance, extrudedShape);
                extrudedFoodInstance.UpdateTRS(food.transform);
                extrudedFoodInstance.shapeType = rollShape;
                extrudedFoodInstance.fillSliceHoles = false;
                extrudedFoodInstance.offsetSliceHoles = true;
                extrudedFoodInstance.destroyOnCut = true;

                _foodManager.CombineFoodInstances(food.foodInstance, extrudedFoodInstance);
                extrudedFoodInstance.UpdateTRS(food.transform);
            }
        }

        FoodExtrusionShapeInfo foodExtrusionShapeInfo = shaperTool.insideShapesInfoHub.GetShape(rollShape);

        Shape shape2 = foodExtrusionShapeInfo.GetInsideShape(shaperTool.shapeCreator, 1, 0);
        Bounds a = shape2.bounds;
        float desiredSize = 1.1f;
        // Normalises the chosen shape so its larger side spans 1.1; e.g. a shape 2.2 wide gives a
        // factor of 0.5.
        float pivotShapeReScale2 = desiredSize / Mathf.Max(shape2.bounds.size.x, shape2.bounds.size.y);
        
        girthScale *= pivotShapeReScale2;
        cylinderRadius *= pivotShapeReScale2;

        // The shape info then adds its own girth factor, applied to the radius only for cylinders.
        if (isConeShape)
        {
            girthScale *= foodExtrusionShapeInfo.coneGirthScale;
        }
        else
        {
            girthScale *= foodExtrusionShapeInfo.cylinderGirthScale;
            cylinderRadius *= foodExtrusionShapeInfo.cylinderGirthScale;
        }

        Bounds globalBound = new Bounds();

        // Largest and type-alternating ingredients come first, so the ones extruded are the first
        // `ingredientsInRollCount` after the shuffle.
        SortRollIngredientByBoundVolume(_rollIngredients);
        Utils.ShuffleList(_rollIngredients, -1, ingredientsInRollCount - 1);
        
        for (int i = 0; i < ingredientsInRollCount; i++)
        {
            _foodsInRoll[i] = rollConfiguration != null ? rollConfiguration.rollSections[0].foods[i] : _rollIngredients[i].food.foodInstance.blueprint;

            FoodBlueprint foodBlueprint = _foodsInRoll[i];
            
            // When a configuration lists more foods than were collected, a temporary food stands
            // in for the missing ingredient and is destroyed after extrusion.
            Food food2 = i < _rollIngredients.Count ? _rollIngredients[i].food : null;
            bool destroyAfterUse = false;

            if (food2 == null)
            {
                food2 = _foodManager.CreateFood(_foodsInRoll[i], false);
                destroyAfterUse = true;
            }

            // Each ingredient gets its own slice of the inside shape, indexed by position among
            // the extruded count.
            shape2 = foodExtrusionShapeInfo.GetInsideShape(shaperTool.shapeCreator, ingredientsInRollCount, i);
            
            Mesh extrudedShape = shaperTool.CreateExtrudedShape(
                foodBlueprint,
                food2?.foodInstance,
                shape2,
                height,
                planeMatrix,
                cylinderRadius,
                0,
                girthScale,
                true,
                false,
                true
            );
            
            // `globalBound` starts from the first extrusion and grows to cover all of them.
            if (i == 0)
            {
                globalBound = extrudedShape.bounds;
            }
            else
            {
                globalBound.Encapsulate(extrudedShape.bounds);
            }
            
            FoodInstance extrudedFoodInstance = CreateFoodInstance(food2.foodInstance, extrudedShape);
            extrudedFoodInstance.UpdateTRS(food.transform);
            extrudedFoodInstance.shapeType = rollShape;
            extrudedFoodInstance.fillSliceHoles = true;
            extrudedFoodInstance.offsetSliceHoles = false;

            _foodManager.CombineFoodInstances(food.foodInstance, extrudedFoodInstance);
            
            extrudedFoodInstance.UpdateTRS(food.transform);

            if (destroyAfterUse)
            {
                _foodManager.DestroyFoodInstance(food2.foodInstance);
            }
        }

        // Ingredients beyond the extruded count are not shown but are remembered by the roll.
        for (int i = ingredientsInRollCount; i < _rollIngredients.Count; i++)
        {
            food.foodInstance.RememberFood(_rollIngredients[i].food.foodInstance);
        }
        
        // `t` runs from 0.5 to 1 with `maxSize`. Example: 1.8 gives 1, so no change; 0.7 gives
        // 0.6, so height and the smaller horizontal side grow by 1/0.6.
        float t = Mathf.Clamp01(maxSize - 0.5f) * 0.5f + 0.5f;

        bool sizeX = globalBound.size.x > globalBound.size.z;
        Vector3 newSize = globalBound.size;
        newSize.y /= t;
        if (sizeX)
        {
            newSize.z /= t;
        }
        else
        {
            newSize.x /= t;
        }

        globalBound.size = newSize;

        FoodAttachments attachments = food.foodInstance.foodAttachments;

        // The shared bound goes to the owners of the last `ingredientsInRollCount` attachments,
        // counted back from the end.
        for (int i = 0; i < ingredientsInRollCount; i++)
        {
            attachments[attachments.Count - 1 - i].connectedPoint.ownerInstance.SetExtrusionInfo(globalBound);
        }
    }

    #region FOOD AND FOOD INSTANCES CREATION FUNCTIONS

    private FoodInstance CreateFoodInstance(FoodBlueprint foodBlueprint, Mesh mesh)
    {
        FoodInstance foodInstance = _foodManager.CreateFoodInstance(foodBlueprint, false);
        foodInstance.displayMesh = mesh;

        return foodInstance;
    }

    private FoodInstance CreateFoodInstance(FoodInstance foodInstance, Mesh mesh)
    {
        FoodInstance customFoodInstance = _foodManager.CreateFoodInstance(foodInstance);
        customFoodInstance.displayMesh = mesh;

        return customFoodInstance;
    }
    
    #endregion

    /// <summary>
    /// Copies vertices, normals, first UV set, submesh 0 triangles and colours into a new mesh.
    /// Positions and normals are moved from one transform's space to the other only when both
    /// transforms are given.
    /// </summary>
    private Mesh RePivotMesh(Mesh mesh, Transform oldTransform = null, Transform newTransform = null)
    {
        Mesh newMesh = new Mesh();

        List<Vector3> vertices = mesh.GetVertices();
        List<Vector3> normals = mesh.GetNormals();

        if (oldTransform != null && newTransform != null)
        {
            Matrix4x4 newMeshMat = newTransform.worldToLocalMatrix * oldTransform.localToWorldMatrix;

            for (int j = 0; j < vertices.Count; j++)
            {
                vertices[j] = newMeshMat.MultiplyPoint3x4(vertices[j]);
                normals[j] = newMeshMat.MultiplyVector(normals[j]);
            }
        }

        newMesh.SetVertices(vertices);
        newMesh.SetNormals(normals);

        newMesh.SetUVs(0, mesh.GetUVs());
        newMesh.SetTriangles(mesh.GetTriangles(), 0);
        newMesh.SetColors(mesh.GetColors());

        return newMesh;
    }

    /// <summary>
    /// Sorts by volume, then moves any ingredient whose type matches the previously kept one to the
    /// back. Example: A1,A2,B,A3 becomes A1,B,A3,A2. Lists with fewer than two entries are
    /// unchanged.
    /// </summary>
    public void SortRollIngredientByBoundVolume(List<RollIngredient> rollIngredients)
    {
        if (rollIngredients.Count < 2)
        {
            return;
        }

        rollIngredients.Sort(new RollIngredientComparer());
        List<RollIngredient> rollIngredientList = new List<RollIngredient>
        {
            rollIngredients[0]
        };
        List<RollIngredient> second = new List<RollIngredient>();
        FoodType lastType = rollIngredients[0].food.foodInstance.blueprint.Type;
        for (int i = 1; i < rollIngredients.Count; i++)
        {
            RollIngredient rollIngredient = rollIngredients[i];
            FoodType foodType = rollIngredient.food.foodInstance.blueprint.Type;
            if (lastType == foodType)
            {
                second.Add(rollIngredient);
            }
            else
            {
                rollIngredientList.Add(rollIngredient);
                lastType = foodType;
            }
        }

        rollIngredients.Clear();
        rollIngredients.AddRange(rollIngredientList);
        rollIngredients.AddRange(second);
    }

    /// <summary>
    /// Cylinders get convex hulls built from the layer mesh at its world scale, rotated only when
    /// `rotateMesh` is set. Cones use a prebuilt hull path chosen by rolling direction.
    /// </summary>
    private List<Vector2[]> GenerateColider(int index, bool rotateMesh = true)
    {
        Quaternion n = _origPosRot.rotation * Quaternion.Inverse(rollingArea.rollEndRotation.rotation);
        Quaternion layerRot = n * _rollingData.meshRenderers[index].transform.rotation;

        Quaternion rot = rotateMesh ? layerRot : Quaternion.identity;

        IRollShape shape = GetCurrentShape();
        bool isCylinderShape = shape == cylinderRollShape;

        if (isCylinderShape)
        {
            bool cylinderIsConvex = isCylinderShape;
            return _foodManager.GenerateColliderHullPaths(_rollingData.meshFilters[index].mesh,
                _rollingData.meshRenderers[index].transform.lossyScale, rot, -1, cylinderIsConvex);
        }
        else
        {
            return _foodManager.GetColliderHullPath(RollShape.Cone, coneRollShape.rollingDirection == RollingDirection.Clockwise);
        }
    }

    /// <summary>
    /// Restores each layer's vertices, normals and local position from the snapshot, then the
    /// root's pose; layer rotations are left as they are.
    /// </summary>
    public void ResetMeshes()
    {
        if (_rollingData == null)
        {
            return;
        }

        for (int i = 0; i < _rollingData.meshFilters.Length; i++)
        {
            MeshFilter f = _rollingData.meshFilters[i];
            Mesh mesh = _rollingData.meshes[i];
            MeshValues values = _rollingData.meshesOrigValues[i];

            f.transform.localPosition = _rollingData.meshesOrigPosRot[i].position;
            mesh.vertices = values.vertices;
            mesh.normals = values.normals;
        }

        _rollingData.rollingRoot.SetPositionAndRotation(_rollingData.origPosRot.position,
            _rollingData.origPosRot.rotation);
    }

    /// <summary>
    /// The pressure ramp is timed from the touch's own start.
    /// </summary>
    private void AddRollingPressure(STTouch touch)
    {
        RollingPressurePoint pressurePoint = new RollingPressurePoint
        {
            touch = touch,
            startTime = touch.StartTime
        };
        _pressurePoints.Add(pressurePoint);
    }

    /// <summary>
    /// Detaches the touch so the point starts fading. A tapped touch doubles the ramp speed;
    /// `skippEnding` swaps the release curve for a 0.4 s linear fade.
    /// </summary>
    private void RemoveRollingPressure(STTouch touch, bool skippEnding = false)
    {
        RollingPressurePoint pressurePoint = GetPressurePoint(touch);
        if (pressurePoint != null)
        {
            pressurePoint.touch = null;
            pressurePoint.endTime = Time.time;
            pressurePoint.tapped = touch.Tapped;
            pressurePoint.skippEnding = skippEnding;
        }
    }

    private RollingPressurePoint GetPressurePoint(STTouch touch)
    {
        for (int i = 0; i < _pressurePoints.Count; i++)
        {
            RollingPressurePoint pressurePoint = _pressurePoints[i];
            if (pressurePoint.touch == touch)
            {
                return pressurePoint;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs backwards so points can be removed during the loop. Live touches are reprojected onto
    /// the surface in the starting root space.
    /// </summary>
    private void UpdatePressurePoints()
    {
        if (_rollingData == null)
        {
            return;
        }

        float limitLevel = GetLimitLevel();

        for (int i = _pressurePoints.Count - 1; i >= 0; i--)
        {
            RollingPressurePoint pressurePoint = _pressurePoints[i];

            if (pressurePoint.touch != null)
            {
                Vector3 worldTouchPos = pressurePoint.touch.IntersectPlane(_rollingData.surfacePlane);
                pressurePoint.localPressurePoint =
                    _origPosRot.InverseTransformPoint(worldTouchPos);
            }

            pressurePoint.pressure = 1;

            // Pressure follows the start curve, then holds at 1. The first frame past the ramp
            // stamps `endTime`, which is why a release fade only starts after the ramp.
            float pressureTime = (Time.time - pressurePoint.startTime) * (pressurePoint.tapped ? 2 : 1);
            if (pressureTime <= _pressureStartDuration)
            {
                pressurePoint.pressure = _pressureStart.Evaluate(pressureTime);
            }
            else if (!pressurePoint.startDone)
            {
                pressurePoint.startDone = true;
                pressurePoint.endTime = Time.time;
            }

            if (pressurePoint.touch == null && pressurePoint.startDone)
            {
                float releaseTime = Time.time - pressurePoint.endTime;
                if (releaseTime >= _pressureReleaseDuration)
                {
                    _pressurePoints.RemoveAt(i);
                }
                else if (pressurePoint.skippEnding)
                {
                    // Linear fast fade. Example: 0.2 s after release gives 0.5, and the point is
                    // removed at 0.4 s or at the release duration.
                    pressurePoint.pressure = Mathf.Clamp01(1f - releaseTime / 0.4f);
                    if (pressurePoint.pressure <= 0f)
                    {
                        _pressurePoints.RemoveAt(i);
                    }
                }
                else
                {
                    pressurePoint.pressure = _pressureRelease.Evaluate(releaseTime);
                }
            }
        }
    }

    private List<RollingPressurePoint> GetPressurePoints()
    {
        return _pressurePoints;
    }

    /// <summary>
    /// Maps completion 0.9 to 1.0 onto 0 to 1; e.g. 0.95 gives 0.5, and anything at or below 0.9
    /// gives 0.
    /// </summary>
    private float GetLimitLevel()
    {
        float completionRate = GetCurrentShape().GetCompletionRate(_rollingData);

        float lm = Mathf.Clamp01(completionRate - 0.9f) / 0.1f;
        return lm;
    }

    /// <summary>
    /// Collects foods overlapping the roller box at the root, parents them under the roll root and
    /// disables their physics, so they move with the roll.
    /// </summary>
    private void GetRollIngredients()
    {
        _rollIngredients.Clear();
        List<Food> list = _foodManager.OverlapBoxToFood(_rollingData.rollingRoot.position, _roller2DBox);
        for (int i = 0; i < list.Count; i++)
        {
            Food food = list[i];
            food.transform.parent = rollingArea.rollRoot;
            food.DisablePhysics();
            _rollIngredients.Add(new RollIngredient(food));
        }
    }

    /// <summary>
    /// Undoes `GetRollIngredients`: unparents each food, turns its physics back on and empties the
    /// list.
    /// </summary>
    private void ResetRollIngredients()
    {
        for (int i = 0; i < _rollIngredients.Count; i++)
        {
            Food food = _rollIngredients[i].food;
            food.transform.parent = null;
            food.EnablePhysics();
        }

        _rollIngredients.Clear();
    }

    /// <summary>
    /// Suspends the roll mat station's removed-from-scene handling while the ingredients are
    /// destroyed, then re-enables it.
    /// </summary>
    private void DisableIngredients(List<RollIngredient> ingredients)
    {
        Station station = RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.RollMat);
        RollingStation rollingStation = null;
        if (station != null)
        {
            rollingStation = station as RollingStation;
        }

        if (rollingStation != null)
        {
            rollingStation.DisableFoodRemovedFromScene();
        }

        for (int index = ingredients.Count - 1; index >= 0; index--)
        {
            // Skips indices that no longer exist if a destroy call shrinks the list.
            if (index < ingredients.Count)
            {
                _foodManager.DestroyFoodInstance(ingredients[index].food.foodInstance);
            }
        }

        ingredients.Clear();

        if (rollingStation != null)
        {
            rollingStation.EnableFoodRemovedFromScene();
        }
    }

    /// <summary>
    /// Pressing rice cancels any roll in progress and sends a finished roll to the tray.
    /// </summary>
    public void RiceButtonTouchStart()
    {
        TriggerRollback();
        TriggerFinnishedRollJumpDown();
    }

    /// <summary>
    /// Each frame while not idle, places the quad and the hiding roll mesh over the rolled part,
    /// following the active shape's centre and rolling direction.
    /// </summary>
    private void MoveHidingQuad()
    {
        if (_rollStatus != RollStatus.None && _rollingData != null)
        {
            Transform rollingContainerTransform = _rollingData.rollingRoot;
            Vector3 localPos = Vector3.zero;
            Quaternion localRot;
            Vector3 pivotLocalPos = Vector3.zero;
            Quaternion pivotLocalRot;
            Vector3 scale = Vector3.one;

            float yScaleByGravity = 0.5f;
            float yLocalPositionByGravity = 0.3f;
            
            // For a cone, the quad sits 0.45 along the cone axis and 0.3 along the rolling
            // direction from the cone centre. The pivot is tilted 7.5 degrees toward the cone
            // centre's side and the quad is widened by 1.5.
            if (_currentRollShape == RollShape.Cone)
            {
                pivotLocalPos = coneRollShape.coneCenterLocalPos;
                localPos = pivotLocalPos + coneRollShape.rollingLocalAxis * 0.45f + coneRollShape.rollingLocalDirection * yLocalPositionByGravity;

                if (coneRollShape.rollingLocalDirection.sqrMagnitude != 0)
                {
                    localRot = Quaternion.AngleAxis(0, Vector3.up) *
                               Quaternion.LookRotation(coneRollShape.rollingLocalDirection,
                                   _rollingData.surfaceLocalPlane.normal);
                }
                else
                {
                    localRot = Quaternion.identity;
                }

                pivotLocalPos = coneRollShape.GetHidePivot(_rollingData);

                float dot = -Mathf.Sign(Vector3.Dot(coneRollShape.coneCenterLocalPos - pivotLocalPos,
                    localRot * Vector3.right));

                pivotLocalRot = localRot * Quaternion.AngleAxis(dot * 7.5f, Vector3.up);
                
                scale = new Vector3(1.5f, 1, 1);
            }
            else
            {
                // The quad is enlarged when the cylinder rolls toward negative local z.
                if (cylinderRollShape.rollingLocalDirection.z > 0)
                {
                    scale = new Vector3(1, 1, 1);
                }
                else
                {
                    scale = new Vector3(1.5f, 2, 1);
                }
                
                pivotLocalPos = cylinderRollShape.centerLocalPos;
                localPos = pivotLocalPos + (cylinderRollShape.rollingLocalDirection * yLocalPositionByGravity);

                if (cylinderRollShape.rollingLocalDirection.sqrMagnitude != 0)
                {
                    localRot = Quaternion.LookRotation(cylinderRollShape.rollingLocalDirection,
                        _rollingData.surfaceLocalPlane.normal);
                }
                else
                {
                    localRot = Quaternion.identity;
                }

                pivotLocalRot = localRot;
            }

            Quaternion worldRot = _rollingData.rollingRoot.rotation * localRot;
            // Turns the quad 90 degrees about x so it lies on the surface, then pushes it 0.15
            // along its own down axis; its z is kept.
            Quaternion worldPlaneRotation = worldRot * Quaternion.AngleAxis(-90, Vector3.right);
            rollingArea.rollHidingFoodQuad.rotation = worldPlaneRotation;

            Vector3 worldCenter = rollingContainerTransform.TransformPoint(localPos);
            Vector3 worldPos = worldCenter + worldPlaneRotation * new Vector3(0, -0.15f, 0);
            worldPos.z = rollingArea.rollHidingFoodQuad.position.z;
            rollingArea.rollHidingFoodQuad.position = worldPos;

            //make appear after a small movement 
            float completionRate = GetCurrentShape().GetCompletionRate(_rollingData);
            // Completion is treated as 0 during the first 0.1 s of a touch, so the quad does not
            // flash on a fresh touch.
            if (completionRate == 1f && _touch != null &&
                Game.time - _touch.StartTime < 0.1f)
            {
                completionRate = 0f;
            }

            // Height grows from 0 at completion 0.3 to full at 0.5; `Lerp` clamps, so 0.4 gives
            // half.
            scale.y *= Mathf.Lerp(0, 1f, (completionRate - 0.3f) / 0.2f);

            rollingArea.rollHidingFoodQuad.localScale = scale;

            rollingArea.rollHidingFoodRollRenderer.transform.parent.SetPositionAndRotation(
                rollingContainerTransform.TransformPoint(pivotLocalPos),
                _rollingData.rollingRoot.rotation * pivotLocalRot);
            rollingArea.rollHidingFoodRollRenderer.transform.SetPositionAndRotation(rollRoot.position, rollRoot.rotation);

            // Conjugating by the pivot transform stretches 20 times along the pivot's local x
            // while leaving the pivot point fixed.
            Matrix4x4 shapeMatrix = Matrix4x4.TRS(pivotLocalPos, pivotLocalRot, new Vector3(1, 1, 1)) *
                                    Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(20, 1, 1)) *
                                    Matrix4x4.TRS(pivotLocalPos, pivotLocalRot, new Vector3(1, 1, 1)).inverse;

            rollingArea.rollHidingFoodRollRenderer.material.SetMatrix("_DeformTRS", shapeMatrix);
            rollingArea.rollHidingFoodRollRenderer.material.SetVector("_CenterPosition", pivotLocalPos);
        }
    }
}
