/*
 * Moves a serving turntable along a spline between the plating and serving stations, slides a
 * delivered plate along a second spline, and scrolls the belt texture to match. OnStationSelect
 * picks the turntable's target end of the spline and its curves, and LateTick plays that move each
 * frame. When a move toward the serving end (0) finishes, LateTick keeps calling
 * TryDeliverServingPlate until the meal is ready; the plate then gets its own timeline, which
 * calls MiddleDelivery and EndDelivery on the meal. Every timer uses -1 for "not running", and
 * ShouldScroll and IsMoving read those timers.
 */
using UnityEngine;

public class ConveyorBelt : MasterBehaviour
{
    private StationManager _stationManager;
    private PlatingStation _platingStation;
    private FoodManager _foodManager;
    private ToolManager _toolManager;
    private PlatingTool _platingTool;

    [Header("References")]
    public Transform turntableTransform;
    public PlaygroundSplines.PlaygroundSpline turntableSpline;
    public PlaygroundSplines.PlaygroundSpline plateSpline;

    public Meal meal;
    private PresentationPlate _conveyorPresentationPlate;

    /// <summary>
    /// Both timelines are idle at -1; any value of 0 or more means the animation runs and counts
    /// elapsed seconds.
    /// </summary>
    private float _turntableConveyorAnimationTime = -1f;
    private float _plateConveyorAnimationTime = -1f;

    /// <summary>
    /// Turntable position as a parameter along turntableSpline: 1 is the plating end and 0 is the
    /// serving end.
    /// </summary>
    private float _turntablePositionInConveyorBelt;
    private float _turntableConveyorAnimationDuration;
    private float _turntableConveyorAnimationStartTime;
    private float _turntableConveyorBeltAnimationEndTime;

    private float _platePositionInConveyorBelt;
    private float _plateConveyorAnimationDuration;
    private float _plateConveyorAnimationStartTime;
    /// <summary>
    /// Plates always travel toward the end of plateSpline; the start parameter is only read, never
    /// set, so it keeps its default of 0.
    /// </summary>
    private float _plateConveyorAnimationEndTime = 1f;

    /// <summary>
    /// Goes from 0 to 1 over plateJumpTime seconds and scales how much of the plate's
    /// conveyorBeltOffset is applied.
    /// </summary>
    private float _plateJumpT;
    private float _plateInitPosY;

    private bool _isServingStation;
    private AudioHubRestaurant.Presentation _audio;

    private AnimationCurve _conveyorCurve;
    private AnimationCurve _conveyorRotationCurve;
    private AnimationCurve _plateConveyorCurve;
    private AnimationCurve _plateJumpCurve;
    private AnimationCurve _plateRotationCurve;

    private AnimationCurve _turntableDeliveredCurve;
    private AnimationCurve _turntableDeliveredRotationCurve;

    private AnimationCurve _conveyorScrollCurve;
    private AnimationCurve _conveyorSoundVolumeCurve;
    private AnimationCurve _conveyorSoundPitchCurve;

    private SASource _conveyorBeltLoopSource;

    /// <summary>
    /// Set when a move toward the serving end finishes; LateTick then retries delivery every frame
    /// until it succeeds or a station change clears it.
    /// </summary>
    private bool _canTryDeliverServingPlate;
    /// <summary>
    /// True while the turntable returns after a delivery; this keeps it out of ShouldScroll,
    /// IsMoving and the belt-follow scroll.
    /// </summary>
    private bool _isMovingBackTurntable;

    [Header("Animation Refs")]
    public Animation turntableAnimation;
    public AnimationClip turntableTiltPlateClip;

    /// <summary>
    /// Only written at the end of OnStationSelect, so an early return there leaves it unchanged.
    /// </summary>
    private StationType _previousStation;

    public Material conveyorBeltMaterial;
    /// <summary>
    /// A copy of the material's _TilingAndOffset vector. Only its z component is changed before it
    /// is written back.
    /// </summary>
    private Vector4 _tileAndScrolling;

    [Header("Settings")]
    public float scrollSpeed = 1f;
    public float plateJumpTime = 0.4f;

    /// <summary>
    /// Scroll phase from 0 to 1: it rises to 0.5 and holds there while scrolling is wanted, then
    /// runs from 0.5 to 1 and wraps to 0.
    /// </summary>
    private float _scrollingT;
    private float _scrollingAmount;

    private int _TilingAndOffsetID;

    private float _turntableVolume;

    /// <summary>
    /// Caches managers and curves and subscribes to station changes. The turntable's start
    /// parameter comes from the spline point closest to where it stands in the scene.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _stationManager = Game.Instance.stationManager;
        _stationManager.onStationSelect += OnStationSelect;

        _foodManager = Game.Instance.foodManager;
        _toolManager = Game.Instance.toolManager;

        _audio = AudioHub.restaurant.presentation;

        _turntablePositionInConveyorBelt = turntableSpline.ClosestTimeFromPoint(turntableTransform.position);
        _turntableConveyorBeltAnimationEndTime = 1f;

        AnimationCurveHub.ConveyorBelt curvesHub = Game.Instance.animationCurveHub.conveyorBelt;
        _plateConveyorCurve = curvesHub.plateConveyorCurve;
        _plateJumpCurve = curvesHub.plateJumpCurve;
        _plateRotationCurve = curvesHub.plateRotationCurve;
        _turntableDeliveredCurve = curvesHub.turntableDeliveredCurve;
        _turntableDeliveredRotationCurve = curvesHub.turntableDeliveredRotationCurve;
        _conveyorScrollCurve = curvesHub.conveyorScrollCurve;
        _conveyorSoundVolumeCurve = curvesHub.conveyorVolumeCurve;
        _conveyorSoundPitchCurve = curvesHub.conveyorPitchCurve;
        // The plate timeline runs for the curve's full length, and the mid-delivery point is
        // derived from this value.
        _plateConveyorAnimationDuration = _plateConveyorCurve.Duration();

        _TilingAndOffsetID = Shader.PropertyToID("_TilingAndOffset");
        _tileAndScrolling = conveyorBeltMaterial.GetVector(_TilingAndOffsetID);
    }

    public override void Unsetup()
    {
    }

    /// <summary>
    /// Runs after Setup, so the station and tool lookups can find objects that registered during
    /// their own Setup.
    /// </summary>
    public override void LateSetup()
    {
        _platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
        _platingTool = _toolManager.ToolTypeToTool(ToolType.Plating) as PlatingTool;
    }

    /// <summary>
    /// Runs, in order: the turntable move, the delivery retry, the plate slide, and the belt
    /// scroll. The delivery retry comes after the turntable step so it sees the flag set in the
    /// same frame.
    /// </summary>
    public override void LateTick()
    {
        if (_turntableConveyorAnimationTime >= 0f)
        {
            _turntableConveyorAnimationTime += Time.deltaTime;
            float turnTableMoveT = _conveyorCurve.Evaluate(_turntableConveyorAnimationTime);
            // The curve maps elapsed time to a 0-1 fraction of the trip. LerpUnclamped lets
            // overshooting curve values carry the turntable past either end.
            _turntablePositionInConveyorBelt = Mathf.LerpUnclamped(_turntableConveyorAnimationStartTime, _turntableConveyorBeltAnimationEndTime, turnTableMoveT);

            Vector3 pos = turntableTransform.position;
            Vector3 fromTurntableSplinePos = turntableSpline.GetPoint(_turntablePositionInConveyorBelt);
            // Only x and z follow the spline; the turntable keeps its own height.
            fromTurntableSplinePos.y = pos.y;
            turntableTransform.position = fromTurntableSplinePos;
            // Rotate adds the curve value as a per-frame increment in degrees, not as an absolute
            // angle.
            turntableTransform.Rotate(Vector3.up, _conveyorRotationCurve.Evaluate(_turntableConveyorAnimationTime));

            if (_turntableConveyorAnimationTime > _turntableConveyorAnimationDuration)
            {
                _turntableConveyorAnimationTime = -1f;
                _isMovingBackTurntable = false;
                // An end parameter other than 1 means the trip went toward the serving end, so
                // delivery may now start.
                if (_turntableConveyorBeltAnimationEndTime != 1f)
                {
                    _canTryDeliverServingPlate = true;
                }
            }

            if (_stationManager.station.type == StationType.PlatePresentation || _stationManager.station.type == StationType.Serving)
            {
                // The timer was just reset to -1 if the move ended this frame, so the loop is not
                // refreshed on that frame.
                if (_turntableConveyorAnimationTime > 0f)
                {
                    _turntableVolume = _conveyorSoundVolumeCurve.Evaluate(turnTableMoveT);
                    float conveyorSoundPitch = _conveyorSoundPitchCurve.Evaluate(turnTableMoveT);
                    _conveyorBeltLoopSource = AudioManager.PlayLoop(_audio.conveyorBeltLoop, _conveyorBeltLoopSource, turntableTransform, _turntableVolume, conveyorSoundPitch);
                }
            }
        }

        if (_canTryDeliverServingPlate)
        {
            TryDeliverServingPlate();
        }

        // Once a plate is on the conveyor, this runs every frame until EndDelivery clears the
        // plate and the timer.
        if (_conveyorPresentationPlate != null && _plateConveyorAnimationTime >= 0f)
        {
            float oldConveyorAnimationTime = _plateConveyorAnimationTime;
            _plateConveyorAnimationTime += Time.deltaTime;
            float plateMoveT = _plateConveyorCurve.Evaluate(_plateConveyorAnimationTime);
            _platePositionInConveyorBelt = Mathf.LerpUnclamped(_plateConveyorAnimationStartTime, _plateConveyorAnimationEndTime, plateMoveT);

            float jumpY = _plateJumpCurve.Evaluate(_plateConveyorAnimationTime);
            // Example: with plateJumpTime 0.4, after 0.2 s _plateJumpT is 0.5, so half of
            // conveyorBeltOffset is added.
            _plateJumpT += Time.deltaTime / plateJumpTime;
            if (_plateJumpT > 1f)
            {
                _plateJumpT = 1f;
            }

            float rotationOnConveyorBelt = _plateRotationCurve.Evaluate(_plateConveyorAnimationTime);
            Quaternion rotation = Quaternion.AngleAxis(rotationOnConveyorBelt, Vector3.forward);

            Vector3 fromPlateSplinePos = plateSpline.GetPoint(_platePositionInConveyorBelt);
            Vector3 offset = (_conveyorPresentationPlate.conveyorBeltOffset * _plateJumpT);

            // The height comes from the plate's height on the turntable plus the jump curve, not
            // from the spline.
            fromPlateSplinePos.y = _plateInitPosY + jumpY;
            _conveyorPresentationPlate.instanceTransform.position = fromPlateSplinePos + offset;
            _conveyorPresentationPlate.instanceTransform.rotation = rotation * _conveyorPresentationPlate.rotationOnTurntable;

            // The middle step fires one second before the end, and only on the frame the timer
            // crosses that point. Example: a 3 s curve triggers MiddleDelivery at 2 s.
            float mid = _plateConveyorAnimationDuration - 1f;
            if (oldConveyorAnimationTime < mid && _plateConveyorAnimationTime >= mid)
            {
                MiddleDelivery();
            }

            if (_plateConveyorAnimationTime > _plateConveyorAnimationDuration)
            {
                EndDelivery();
            }
        }

        // While scrolling is wanted, the phase ramps to 0.5 and holds there. When it stops being
        // wanted, the phase finishes from 0.5 up to 1 and resets to 0. scrollSpeed is seconds per
        // unit of phase, so with 1 the ramp-up takes 0.5 s.
        bool scrolling = false;
        if (ShouldScroll())
        {
            if (_scrollingT < 0.5f)
            {
                _scrollingT += Time.deltaTime / scrollSpeed;
                if (_scrollingT > 0.5f)
                {
                    _scrollingT = 0.5f;
                }
            }
            else
            {
                _scrollingT = 0.5f;
            }
            scrolling = true;
        }
        else if (_scrollingT > 0f && _scrollingT < 1f)
        {
            _scrollingT += Time.deltaTime / scrollSpeed;
            scrolling = true;
            if (_scrollingT > 1f)
            {
                _scrollingT = 0f;
            }
        }
        else
        {
            // Covers idle (phase 0), so no scroll update happens.
            _scrollingT = 0f;
        }

        if (scrolling)
        {
            // While the turntable is mid-trip and moving forward, the belt offset follows its
            // position directly. Example: parameter 0.25 gives -0.5.
            if (_turntablePositionInConveyorBelt > 0f && _turntablePositionInConveyorBelt < 1f && !_isMovingBackTurntable)
            {
                _scrollingAmount = -_turntablePositionInConveyorBelt * 2f;
            }
            else
            {
                // Otherwise the offset keeps growing at a speed shaped by the scroll curve over
                // the phase.
                _scrollingAmount += (_conveyorScrollCurve.Evaluate(_scrollingT) * Time.deltaTime);
            }
            _tileAndScrolling.z = _scrollingAmount;
            conveyorBeltMaterial.SetVector(_TilingAndOffsetID, _tileAndScrolling);
        }
    }

    /// <summary>
    /// Called every frame while the flag is set. It succeeds only when the serving side has no
    /// presentation plate, the meal holds no food and the plating tool holds some food. On success
    /// it starts both the plate slide and the turntable's return to the plating end.
    /// </summary>
    private void TryDeliverServingPlate()
    {
        if (!meal.ServingHasPresentationPlate() && meal.GetFoodCount() == 0 && _platingTool.GetPlatingFoodsCount() > 0)
        {
            _conveyorPresentationPlate = meal.DoPointOfNoReturnPlateTransfer();
            // The turntable's rotation and height at handoff are the base that the slide's
            // rotation and jump are applied to.
            _conveyorPresentationPlate.rotationOnTurntable = _conveyorPresentationPlate.instanceTransform.rotation;
            _plateInitPosY = _conveyorPresentationPlate.instanceTransform.position.y;
            _plateConveyorAnimationTime = 0f;

            turntableAnimation.Play(turntableTiltPlateClip.name);

            _turntableConveyorAnimationTime = 0f;
            _turntableConveyorAnimationStartTime = _turntablePositionInConveyorBelt;
            _turntableConveyorBeltAnimationEndTime = 1f;
            _conveyorCurve = _turntableDeliveredCurve;
            _conveyorRotationCurve = _turntableDeliveredRotationCurve;
            _turntableConveyorAnimationDuration = _conveyorCurve.Duration();
            // Marks the return trip, so ShouldScroll and IsMoving ignore the turntable timeline
            // and the scroll stops following its position.
            _isMovingBackTurntable = true;
            // Clearing the flag makes delivery happen once per arrival.
            _canTryDeliverServingPlate = false;

            meal.FoodJump();
            AudioManager.PlayEffect(_audio.turntableThrowingOffPlate, turntableTransform.position);

            if (_conveyorPresentationPlate.plateType == PresentationPlate.PlateType.Porcelain)
            {
                AudioManager.PlayEffect(_audio.platePorcelainOnConveyorBeltImpact, _conveyorPresentationPlate.instanceTransform);
            }
            else
            {
                AudioManager.PlayEffect(_audio.plateWoodOnConveyorBeltImpact, _conveyorPresentationPlate.instanceTransform);
            }
        }
    }

    /// <summary>
    /// Called once per delivery, from the plate slide one second before it ends.
    /// </summary>
    private void MiddleDelivery()
    {
        meal.SetFullyDeliveredPresentationPlate();
    }

    /// <summary>
    /// Resetting the jump fraction and the plate timer lets the next delivery start from zero.
    /// </summary>
    private void EndDelivery()
    {
        _plateJumpT = 0f;
        _conveyorPresentationPlate = null;
        _plateConveyorAnimationTime = -1f;
        meal.SetFinalDeliveredPresentationPlate();
        meal.FoodBounce();
    }

    /// <summary>
    /// Going to Serving with a plate on the plating station aims the turntable at parameter 0. Any
    /// other station aims it at 1, unless the turntable already sits at the plating end and the
    /// previous station was not Serving. The trip only starts when the plating station holds a
    /// plate.
    /// </summary>
    private void OnStationSelect()
    {
        if (_stationManager.station.type == StationType.Serving)
        {
            _isServingStation = true;
            if (_platingStation.plateSwitching.HasCurrentPlate())
            {
                _turntableConveyorBeltAnimationEndTime = 0f;
                // The argument is true when the plating tool holds no foods.
                Game.Instance.characterManager.GetActiveCharacter().characterBehavior.PlateEnterOnConveyorBelt(_platingTool.GetPlatingFoodsCount() == 0);
            }

            AnimationCurveHub.ConveyorBelt curvesHub = Game.Instance.animationCurveHub.conveyorBelt;
            _conveyorCurve = curvesHub.toServingStationCurve;
            _conveyorRotationCurve = curvesHub.toServingStationRotationCurve;
        }
        else
        {
            if (_conveyorPresentationPlate == null)
            {
                Game.Instance.characterManager.GetActiveCharacter().characterBehavior.CancelReactToPlateEneter();
            }

            // Moving between two non-Serving stations while the turntable is already within 0.01
            // of the plating end needs no move, so the method returns early.
            bool shouldCancelMovement = _previousStation == StationType.Serving || _turntablePositionInConveyorBelt < 0.99f;
            if (!shouldCancelMovement)
            {
                return;
            }

            _isServingStation = false;
            _canTryDeliverServingPlate = false;
            // Setting this to 1 also means a finished trip will not set the delivery flag.
            _turntableConveyorBeltAnimationEndTime = 1f;

            AnimationCurveHub.ConveyorBelt curvesHub = Game.Instance.animationCurveHub.conveyorBelt;
            _conveyorCurve = curvesHub.toPlatingStationCurve;
            _conveyorRotationCurve = curvesHub.toPlatingStationRotationCurve;
        }

        _turntableConveyorAnimationDuration = _conveyorCurve.Duration();

        // Without a current plate, only the target and curves change; the turntable stays where it
        // is.
        if (_platingStation.plateSwitching.HasCurrentPlate())
        {
            _turntableConveyorAnimationTime = 0f;
            _turntableConveyorAnimationStartTime = _turntablePositionInConveyorBelt;
            _isMovingBackTurntable = false;
        }

        _previousStation = _stationManager.station.type;
    }

    /// <summary>
    /// True only at the serving station, and only while the turntable moves forward or the plate is
    /// in the first second of its slide.
    /// </summary>
    private bool ShouldScroll()
    {
        return
            _isServingStation &&
            (
                (!_isMovingBackTurntable && _turntableConveyorAnimationTime >= 0f) ||
                ((_plateConveyorAnimationTime >= 0) && (_plateConveyorAnimationTime < 1f))
            );
    }

    /// <summary>
    /// Like ShouldScroll, but not tied to the serving station, and true for the whole plate slide.
    /// </summary>
    public bool IsMoving()
    {
        return
            (!_isMovingBackTurntable && _turntableConveyorAnimationTime >= 0f) ||
            (_plateConveyorAnimationTime >= 0);
    }
}
