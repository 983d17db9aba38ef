/*
 * Drives one food item at the plate-presentation station through its life there. SetFoodInstance
 * registers the food with the plating tool and caches the transform, curves, camera and tool that
 * every other method relies on, so it must run first. While the food has a parent transform (a
 * grid cell or the plate), Update eases its local position toward a target position along a curve.
 * It also layers timed effects on top: jump-up, bounce impact through the jiggle bone, and
 * stacking and removal highlights written into the material property block. It then smooths the
 * render transform toward the logical transform, and LateUpdate copies the jiggle rotation and
 * clamps the height. Touch rotation, hovering over another food, stack connections and an
 * accessory list are driven from outside through the public calls.
 */
using System.Collections.Generic;
using UnityEngine;
using STUtils;

/// <summary>
/// A scene food that knows its plating parent, its target spot and the foods and accessories
/// stacked on it.
/// </summary>
public class PlatingFood : SceneFood
{
    [System.NonSerialized]
    
    [Header("References")]
    public PlatingTool platingTool;

    /// <summary>
    /// Created lazily by AddFoodConnection; a null list and an empty list are treated alike by
    /// every query method here.
    /// </summary>
    [System.NonSerialized]
    public List<PlatingFood> connectedFoods;
    [System.NonSerialized]
    public PlatingFood stackedOntoFood; // each food can be only stacked onto one food

    /// <summary>
    /// Cached in SetFoodInstance; Update evaluates these curves every frame, so it relies on that
    /// call having happened.
    /// </summary>
    AnimationCurveHub.Plating _curves;
    Camera                    _mainCamera;
    Transform                 _transform;
    Transform                 _parentTransform;
    /// <summary>
    /// Both positions are in the parent's local space; _movingPosition is eased toward
    /// _targetPosition and is reseeded from localPosition whenever the parent changes or graphics
    /// lerp, so the food does not jump.
    /// </summary>
    Vector3                   _movingPosition;
    Vector3                   _targetPosition;
    
    // plating
    Quaternion                _initRotationOnLift;
    /// <summary>
    /// Seconds for _platingWeight to go from 0 to 1; at 60 fps each frame adds about 1/60/0.4 ≈
    /// 0.042, so the ease takes about 24 frames.
    /// </summary>
    float                     _platingTime = 0.4f;
    bool                      _isRotating;

    [System.NonSerialized]
    public float timeCreated;
    [System.NonSerialized]
    public Vector3 platingScale;
    Vector3                   _renderInitScale;
    /// <summary>
    /// Setting this to 0 restarts the plating ease; IsBeingPlated reports true while it is below 1.
    /// </summary>
    float                     _platingWeight;
    /// <summary>
    /// When set, Update returns before doing anything, including base.Update, so the pose stays
    /// fixed for a photo.
    /// </summary>
    bool                      _freeze;

    FoodGridCell              _gridCell;
    /// <summary>
    /// The tracking flag is only written when moving away from an existing cell; the first
    /// assignment from null is not recorded, but clearing to null from a cell is.
    /// </summary>
    public FoodGridCell foodGridCell
    {
        get { return _gridCell; }
        set
        {
            if (value != _gridCell && _gridCell != null)
            {
                Tracking.TrackedPlayerActions[Tracking.PlayerActions.IngredientPosition] = "Yes";
            }
            _gridCell = value;
        }
    }

    /// <summary>
    /// Set by the owning food's AddFoodConnection to this food's position in that list; also used
    /// as the phase offset of the removal shake so stacked foods do not shake in sync.
    /// </summary>
    [System.NonSerialized]
    public int stackIndex;

    [Header("Parenting")]
    public Transform parentingTransform;

    [Header("Rendering")]
    public MeshFilter meshFilter;
    public Transform renderTransform;

    [Header("Collision/Raycasting")]
    public MeshCollider meshCollider;
    public Rigidbody rigidbodyRef;

    // jiggle
    [Header("Jiggle")]
    public JiggleBone jiggleBone;
    float                     _currentTouchAngle;
    float                     _prevTouchAngle;
    float                     _initTouchAngle;

    Vector2                   _touchDeltaSmooth;

    // bounce hint
    bool                      _isBounceHinting;
    float                     _bounceHintT;
    float                     _bounceHintCurveEval;
    float                     _bounceHintMultiplier;

    // bounce impact
    float                     _bounceImpactT;
    float                     _bounceImpactMultiplier;
    float                     _bounceImpactCurveEval;
    /// <summary>
    /// Default axis for the impact tilt until BounceImpact picks forward or its negative.
    /// </summary>
    Vector3                   _bounceImpactLookDir = Vector3.forward;

    // jump up
    bool                      _isJumping;
    float                     _jumpUpT;
    float                     _jumpUpAmount;
    float                     _jumpUpCurveEval;

    [System.NonSerialized]
    public bool createdOnTrayTap;
    [System.NonSerialized]
    public Vector3 positionOnStartDrag;

    // animating target position 
    bool                      _isAnimatingTargetPosition;
    float                     _animateTargetPositionT;
    /// <summary>
    /// Seconds the grid-switch animation takes, advanced in Update only while the food has both a
    /// parent and a grid cell.
    /// </summary>
    float                     _animateTargetPositionTime = 0.4f;
    Vector3                   _animatedTargetPosition;
    Vector3                   _targetPositionOnStartAnimating;

    // rendering
    Material                  _sharedMat;
    MaterialPropertyBlock     _propBlock;
    float                     _highlightAmount;
    float                     _highlightT;
    float                     _highlightCurveDuration;
    bool                      _isHighlighting;
    float                     _highlightStartTime;

    // stack removal
    float                     _stackRemovalHighlightAmount;
    float                     _stackRemovalHighlightT;
    bool                      _isStackRemovalHighlighting;
    float                     _stackRemovalHighlightStartTime;
    Vector3                   _stackRemovalShakePosition;
    float                     _stackRemovalWeight;

    // lerping
    [System.NonSerialized]
    public bool isDeliveredToServing;
    bool _hasFinishedLerpingIntoScene;
    bool _isRendering;

    // ingredient hover
    float _ingredientDeltaRotation;
    Vector3 _hoverStartPos;
    Vector3 _hoverStartLocalPos;
    Vector3 _hoverStartDir;
    Vector3 _hoverStartDirInverse;
    Vector3 _hoverParentHitPoint;
    Vector3 _hoverParentNormal;
    Vector3 _hoverMoveDir;
    bool    _isHovering;
    bool _hasDetectedSurfaceOfParent;

    List<PlatingFoodAccessory> _accessories;

    /// <summary>
    /// Order matters: base setup runs first, then references are cached before anything reads them.
    /// The collider stays disabled until EndAnimateTargetPosition turns it on. _propBlock is nulled
    /// so SetPropertyBlock does nothing until StartRendering. createdOnTrayTap must already be set
    /// by the caller because it is read here.
    /// </summary>
    public override void SetFoodInstance(FoodInstance foodInstance)
    {
        base.SetFoodInstance(foodInstance);

        rigidbodyRef.detectCollisions = true;
        rigidbodyRef.solverIterations = 0;

        timeCreated = Time.time;

        _transform                      = transform;
        this.foodInstance               = foodInstance;

        meshFilter.sharedMesh           = foodInstance.displayMesh;
        meshCollider.sharedMesh         = foodInstance.GetCollisionMesh();

        // Captured world-intent scale; Update reapplies it each frame, divided by the parent's
        // scale.
        platingScale                    = _transform.localScale;

        platingTool                     = (Game.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation).platingTool;
        _curves                         = Game.Instance.animationCurveHub.plating;
        _mainCamera                      = Game.Instance.cameraManager.mainCamera;

        meshCollider.enabled = false;

        _sharedMat = Game.Instance.foodManager.GetMaterial(foodInstance, FoodManager.MaterialType.PresentationView);
        _propBlock = null;
        _highlightCurveDuration = _curves.platingFoodHighlightCurve.Duration();

        _initRotationOnLift            = transform.rotation;

        _renderInitScale = GetEndScale();

        _hasFinishedLerpingIntoScene = false;
        _isAnimatingTargetPosition = false;

        // Registered with the tool's station list here; OnRemoveFoodInstance removes it from this
        // list and from the plate list.
        platingTool.platingFoodsInStation.Add(this);
        if (createdOnTrayTap)
        {
            platingTool.SetThrownInPosition(this);
        }

        SetShadowDynamicPlane(platingTool.GetShadowPlane());
    }

    /// <summary>
    /// Undoes SetFoodInstance's registration, resets the highlight values on the renderer and makes
    /// all accessories disappear.
    /// </summary>
    public override void OnRemoveFoodInstance()
    {
        base.OnRemoveFoodInstance();

        platingTool.platingFoodsInStation.Remove(this);
        platingTool.platingFoodsOnPlate.Remove(this);

        EndRendering();
        RemoveAllAccessories();
    }

    /// <summary>
    /// Swaps in the presentation material, starts the plating property block on the food instance
    /// and caches it so SetPropertyBlock can push highlights. Accessories start rendering with
    /// their owner. Update calls this once, after the graphics lerp has finished, if rendering has
    /// not already started.
    /// </summary>
    public void StartRendering()
    {
        meshRenderer.sharedMaterial = _sharedMat;
        foodInstance.StartPlatingPropertyBlock();
        _propBlock = foodInstance.GetPropertyBlock();
        SetPropertyBlock();
        if (_accessories != null)
        {
            for (int j = 0; j < _accessories.Count; j++)
            {
                PlatingFoodAccessory accessory = _accessories[j];
                accessory.StartRendering();
            }
        }
        _isRendering = true;
    }

    /// <summary>
    /// Highlights are zeroed and pushed once before the block ends, so the renderer is not left
    /// showing a highlight.
    /// </summary>
    public void EndRendering()
    {
        if (_propBlock != null && meshRenderer != null)
        {
            _highlightAmount = 0;
            _stackRemovalHighlightAmount = 0;
            foodInstance.SetPlatingPropertyBlock(_highlightAmount, _stackRemovalHighlightAmount, 0f);
            foodInstance.SetMaterialPropertyBlock(meshRenderer);
        }
        if (_accessories != null)
        {
            for (int j = 0; j < _accessories.Count; j++)
            {
                PlatingFoodAccessory accessory = _accessories[j];
                accessory.EndRendering();
            }
        }
        foodInstance.EndPlatingPropertyBlock();

        _isRendering = false;
    }

    /// <summary>
    /// The index is the list count before the add, so the first connected food gets 0 and the
    /// second gets 1.
    /// </summary>
    public void AddFoodConnection(PlatingFood other)
    {
        if (connectedFoods == null) connectedFoods = new List<PlatingFood>();

        other.stackIndex = connectedFoods.Count;
        connectedFoods.Add(other);
    }

    /// <summary>
    /// The remaining foods keep their stackIndex values; nothing is renumbered.
    /// </summary>
    public void RemoveFoodConnection(PlatingFood other)
    {
        if (connectedFoods == null) return;

        if (connectedFoods.Contains(other)) connectedFoods.Remove(other);
    }

    public bool HasConnectedFoods()
    {
        return connectedFoods != null && connectedFoods.Count > 0;
    }

    public bool ContainsInConnectedFoods(PlatingFood food)
    {
        if (connectedFoods == null || connectedFoods.Count == 0) return false;

        return connectedFoods.Contains(food);
    }

    public void SetShadowDynamicPlane(Transform shadowPlane)
    {
        if (_shadow != null)
        {
            _shadow.yRotationFactor = 1f;
            _shadow.SetDynamicShadowPlane(shadowPlane);
        }
    }

    /// <summary>
    /// Reseeding _movingPosition from the new local position makes the ease start where the food
    /// already is. The layer switch pairs with RemoveParent, which puts the food on the dragged
    /// layer.
    /// </summary>
    public void SetRealParent(Transform parent)
    {
        _parentTransform            = parent;
        transform.parent                = _parentTransform;
        _movingPosition                 = transform.localPosition;

        gameObject.layer                = LayerMask.NameToLayer(PlatingTool.PlatingFoodLayerName);
    }

    /// <summary>
    /// Attachments are rendered and the renderer forced before freezing, because Update stops doing
    /// any work once _freeze is true.
    /// </summary>
    public void SetForPhoto()
    {
        RenderAttachments();
        ForceRender();
        _freeze = true;

    }

    public void UnsetForPhoto()
    {
        _freeze = false;
    }

    public override void OnLerpGraphics()
    {
        base.OnLerpGraphics();
        _movingPosition = transform.localPosition;
    }

	/// <summary>
	/// The rotation is saved before unparenting, and a weight of 0 makes the plating ease replay on
	/// the next SetRealParent. While unparented, Update returns early, after the lerp check.
	/// </summary>
	public void RemoveParent()
    {
        _initRotationOnLift             = transform.rotation;
        transform.parent                = null;
        _parentTransform                = null;

        _platingWeight                  = 0f; // re-animate while unparented

        gameObject.layer                = LayerMask.NameToLayer(PlatingTool.DraggedPlatingFoodLayerName);
    }

    public bool HasParent(Transform other)
    {
        if (_parentTransform == null) return false;
        if (_parentTransform == other) return true;

        return false;
    }

    public Transform GetParent()
    {
        return _parentTransform;
    }

    protected override FoodManager.MaterialType GetMaterialType()
    {
        return FoodManager.MaterialType.PresentationView;
    }

    public void SetTargetPosition(Vector3 targetPosition)
    {
        _targetPosition = targetPosition;
    }

    /// <summary>
    /// Animates from the current target to the new one; the start is captured here so Update can
    /// interpolate between fixed ends while t goes from 0 to 1.
    /// </summary>
    public void StartAnimateTargetPosition(Vector3 targetPosition)
    {
        _animatedTargetPosition = targetPosition;
        _targetPositionOnStartAnimating = _targetPosition;
        _animateTargetPositionT = 0;
        _isAnimatingTargetPosition = true;
    }

    /// <summary>
    /// Runs once when the animation reaches t = 1: it detaches the tray link, plays a landing sound
    /// and finally enables the collider that SetFoodInstance disabled.
    /// </summary>
    void EndAnimateTargetPosition()
    {
        foodInstance.trayFood = null;
        Game.Instance.foodAudioController.PlayCollisionEffect(foodInstance, System.DateTime.Now, 1f, 0.15f);
        _isAnimatingTargetPosition = false;

        meshCollider.enabled = true;
    }

    public Vector3 GetTargetPosition()
    {
        return _targetPosition;
    }

    /// <summary>
    /// A shallow copy lets callers change the original list while iterating; returns null, not an
    /// empty list, when there are no connections.
    /// </summary>
    public List<PlatingFood> GetConnectedFoodsClone()
    {
        if (connectedFoods == null || connectedFoods.Count == 0) return null;
        List<PlatingFood> cloned = new List<PlatingFood>();
        for (int j = 0; j < connectedFoods.Count; j++)
        {
            cloned.Add(connectedFoods[j]);
        }
        return cloned;
    }

    /// <summary>
    /// Disabling only goes to the base; enabling also restarts plating rendering.
    /// </summary>
    public override void SetRendererEnabled(bool enabled)
    {
        base.SetRendererEnabled(enabled);
        if (enabled)
        {
            StartRendering();
        }
    }

    public bool HasParentTransform()
    {
        return _parentTransform != null;
    }

    public bool HasDragger()
    {
        return dragger != null;
    }

    void Update()
    {
        if (_freeze) return;
        
        base.Update();

        // While graphics lerp in, the finish flag is held false; on the first frame after, the
        // food is handed to the plate or grid cell and rendering starts, exactly once per lerp.
        if (IsLerpingGraphics())
        {
            _hasFinishedLerpingIntoScene = false;
        }
        else
        {
            if (!_hasFinishedLerpingIntoScene)
            {
                FinishInternalLerpingIntoScene();
                if (!_isRendering) StartRendering();
            }
        }

        // Everything below needs a parent to convert local positions, so unparented foods skip
        // effects and scaling.
        if (_parentTransform == null) return;

        // Once the weight reaches 1, t stays 1 and Lerp snaps the position onto the target each
        // frame. Earlier, for example at weight 0.5, the position moves curve(0.5) of the
        // remaining distance per frame.
        float t = 1f;
        if (_platingWeight < 1f)
        {
            _platingWeight              = _platingWeight + Time.deltaTime / _platingTime;
            _platingWeight              = _platingWeight > 1f ? 1f : _platingWeight;
            t                           = _curves.platingIngredientCurve.Evaluate(_platingWeight);
        }

        if (foodGridCell != null)
        {
            // _jumpUpT counts down at 2 per second and the curve is read at 1 - T, so it plays
            // forward; a start of 1 lasts 0.5 s. The landing triggers a bounce impact.
            if (_jumpUpT > 0f)
            {
                _jumpUpT = _jumpUpT - Time.deltaTime * 2f;
                _jumpUpCurveEval = _curves.platingJumpUpCurve.Evaluate(1f - _jumpUpT);
                if (_jumpUpT < 0f)
                {
                    _jumpUpCurveEval = 0f;
                    _jumpUpT = 0f;
                    _isJumping = false;
                    BounceImpact(0.5f, 0.6f);
                }
            }

            if (_isAnimatingTargetPosition)
            {
                if (_animateTargetPositionT < 1f)
                {
                    _animateTargetPositionT = _animateTargetPositionT + Time.deltaTime / _animateTargetPositionTime;
                    if (_animateTargetPositionT > 1f)
                    {
                        _animateTargetPositionT = 1f;
                        EndAnimateTargetPosition();
                    }
                }
                // The unclamped lerp lets the curve overshoot past either end for a springy
                // switch.
                float animateEval = _curves.plateSwitchFoodGridLerpCurve.Evaluate(_animateTargetPositionT);
                _targetPosition = Vector3.LerpUnclamped(_targetPositionOnStartAnimating, _animatedTargetPosition, animateEval);
            }

            _movingPosition             = Vector3.Lerp(_movingPosition, _targetPosition, t);

            // Jumping adds a vertical offset in world space; while hovering, HoverUpdate owns the
            // position, so it is not overwritten here.
            if (_isJumping)
            {
                transform.position          = _parentTransform.TransformPoint(_movingPosition) + new Vector3(0f, _jumpUpCurveEval * _jumpUpAmount, 0f);
            }
            else if (!_isHovering)
            {
                transform.position          = _parentTransform.TransformPoint(_movingPosition);
            }
        }

        if (_isBounceHinting)
        { 
            // Advances at 2 per second, so the hint curve runs for half a second before the hint
            // stops itself.
            _bounceHintT                = _bounceHintT + Time.deltaTime * 2f;
            _bounceHintCurveEval        = _curves.platingBounceHintCurve.Evaluate(_bounceHintT);
            _bounceHintMultiplier       = Mathf.Lerp(_bounceHintMultiplier, 1f, 8f * Time.deltaTime);
            if (_bounceHintT > 1f)
            {
                _bounceHintT                = 0f;
                _isBounceHinting            = false;
            }
        }
        
        bool isAnyActionRendering = false;
        // rendering
        if (Time.time - _highlightStartTime > 0.1f)
        {
            _isHighlighting = false;
        }
        if (_isHighlighting)
        {
            _highlightT = (_highlightT + Time.deltaTime) % _highlightCurveDuration;
            _highlightAmount = _curves.platingFoodHighlightCurve.Evaluate(_highlightT);
            isAnyActionRendering = true;
        }
        else if (_highlightAmount > 0f)
        {
            _highlightAmount = _highlightAmount - Time.deltaTime;
            if (_highlightAmount < 0) _highlightAmount = 0f;
            isAnyActionRendering = true;
        }

        // Same timeout for the removal highlight. While it is active, the shake weight ramps to 1
        // at 1 per second and the x offset is sin(stackIndex + 12·time)·0.01·weight. When it
        // stops, the weight eases toward 0 and scales the shake down.
        if (Time.time - _stackRemovalHighlightStartTime > 0.1f)
        {
            _isStackRemovalHighlighting = false;
        }
        if (_isStackRemovalHighlighting)
        {
            _stackRemovalHighlightT = (_stackRemovalHighlightT + Time.deltaTime) % _highlightCurveDuration;
            _stackRemovalHighlightAmount = _curves.platingFoodHighlightCurve.Evaluate(_stackRemovalHighlightT);
            if (_stackRemovalWeight < 1f)
            {
                _stackRemovalWeight = _stackRemovalWeight + Time.deltaTime;
                if (_stackRemovalWeight > 1f) _stackRemovalWeight = 1f;
            }
            _stackRemovalShakePosition.x = Mathf.Sin(stackIndex + Time.time * 12f) * 0.01f * _stackRemovalWeight;

            isAnyActionRendering = true;
        }
        else
        {
            if (_stackRemovalHighlightAmount > 0f)
            {
                _stackRemovalHighlightAmount = _stackRemovalHighlightAmount - Time.deltaTime;
                if (_stackRemovalHighlightAmount < 0) _stackRemovalHighlightAmount = 0f;
                isAnyActionRendering = true;
            }
            _stackRemovalWeight = Mathf.Lerp(_stackRemovalWeight, 0f, 8f * Time.deltaTime);
            _stackRemovalShakePosition.x *= _stackRemovalWeight;
        }

        // The property block is only pushed on frames where a highlight value actually changed.
        if (isAnyActionRendering)
        {
            SetPropertyBlock();
        }

        // bouncing
        if (_bounceImpactT > 0f)
        {
            // Counts down at 0.5 per second, so a start of 0.6 gives 1.2 s. The curve, read at 1 -
            // T, gives the tilt in degrees around the look axis, applied as the jiggle bone's
            // offset.
            _bounceImpactT = _bounceImpactT - Time.deltaTime * 0.5f;
            _bounceImpactCurveEval = _curves.platingBounceImpactCurve.Evaluate(1f - _bounceImpactT);
            if (_bounceImpactT < 0f)
            {
                _bounceImpactCurveEval = 0f;
                _bounceImpactT = 0f;
            }
            Quaternion rotation = Quaternion.AngleAxis(_bounceImpactCurveEval, _bounceImpactLookDir);
            jiggleBone.SetOffsetRotation(rotation);
        }

        // scaling when deliver to serving
        if (!isDeliveredToServing)
        {
            // Dividing by the parent's lossy scale, component by component, keeps the world size
            // at platingScale; for example, platingScale 1 under a parent of scale 2 becomes a
            // local scale of 0.5.
            if (transform.parent != null)
            {
                transform.localScale = Utils.MemberWiseDivision(platingScale, transform.parent.lossyScale);
            }
            else
            {
                transform.localScale = platingScale;
            }
        }
        // The visible mesh trails the logical transform by 12·dt of the gap per frame, and only
        // the visuals carry the removal shake.
        renderTransform.position = Vector3.Lerp(renderTransform.position, transform.position + _stackRemovalShakePosition, 12f * Time.deltaTime);

        // Removes one accessory per frame, oldest first, until the count is back within the cap.
        if (_accessories != null && _accessories.Count > PlatingTool.MaxAccessoriesOnFood)
        {
            RemoveBottomAccessory();
        }
    }

    /// <summary>
    /// Does nothing before StartRendering has fetched the block.
    /// </summary>
    void SetPropertyBlock()
    {
        if (_propBlock == null) return;

        foodInstance.SetPlatingPropertyBlock(_highlightAmount, _stackRemovalHighlightAmount, PlatingTool.FoodAndStickerRenderOffset);

        foodInstance.SetMaterialPropertyBlock(meshRenderer);
    }

    /// <summary>
    /// A food that lerped in with no dragger and no cell is placed on the plate by the tool; one
    /// with a cell makes that cell recompute its stack bounds.
    /// </summary>
    void FinishInternalLerpingIntoScene()
    {
        if (dragger == null && foodGridCell == null)
        {
            platingTool.AddFoodToPlate(this);
        }
        if (foodGridCell != null) // END IMITATING GRID CELL DRAG
        {
            foodGridCell.UpdateStackBounds();
        }

        _hasFinishedLerpingIntoScene = true;
    }

    /// <summary>
    /// Runs after Update so the jiggle bone's rotation for this frame is copied; the work is
    /// skipped for foods that are neither pending a render nor visible.
    /// </summary>
    void LateUpdate()
    {
        if (_isPendingToRender || (meshRenderer.enabled && meshRenderer.isVisible))
        {
            renderTransform.rotation = jiggleBone.transform.rotation;

            if (!isDeliveredToServing)
            {
                // Keeps undelivered foods from sinking below the tool's minimum height.
                if (transform.position.y < PlatingTool.MinVertical)
                {
                    Vector3 newPos = transform.position;
                    newPos.y = PlatingTool.MinVertical;
                    transform.position = newPos;
                }
            }
        
            RenderAttachments();
        }
    }

    // hinting

    public void BounceHint()
    {
        // Starts a half-second hint; Update clears the flag when it ends.
        _isBounceHinting = true;
    }

    public void HighlightStacking()
    {
        // Must be called repeatedly; Update drops the highlight 0.1 s after the last call.
        _isHighlighting = true;
        _highlightStartTime = Time.time;
    }

    public void HighlightRemoval()
    {
        // Same repeat-or-expire rule as HighlightStacking, for the removal highlight and shake.
        _isStackRemovalHighlighting = true;
        _stackRemovalHighlightStartTime = Time.time;
    }

    // attachments

    public PlatingFoodAccessory TryGetAccessoryWithCollider(Collider compareCollider)
    {
        // A linear search comparing each accessory's collider, with null when none matches.
        if (_accessories == null) return null;
        for (int j = 0; j < _accessories.Count; j++)
        {
            PlatingFoodAccessory accessory = _accessories[j];
            if (accessory.colliderRef == compareCollider)
            {
                return accessory;
            }
        }
        return null;
    }

    public PlatingFoodAccessory TryGetBottomAccessory()
    {
        // Index 0 is the oldest accessory added, which is also the one the cap removes.
        if (_accessories == null || _accessories.Count == 0) return null;
        return _accessories[0];
    }

    public void BounceImpact(float density, float timeStart, bool inverse = false)
    {
        // The multiplier is the clamped density times the clamped inverse size; for density 0.5
        // and a bounds magnitude of 0.9, that is 0.5 × 0.1 = 0.05. inverse chooses forward over
        // backward as the tilt axis.
        _bounceImpactT = timeStart;
        float size = foodInstance.GetCombinedBounds(true).size.magnitude;
        _bounceImpactMultiplier = Mathf.Clamp(density, 0f, 0.5f) * Mathf.Clamp(1f - size, 0.02f, 0.15f);
        _bounceImpactLookDir = inverse ? Vector3.forward : -Vector3.forward;
    }

    public void JumpUp(float amount, float timeStart)
    {
        // timeStart sets how much of the jump remains; at 2 per second, 0.5 gives a quarter-second
        // hop.
        _jumpUpT = timeStart;
        _jumpUpAmount = amount;
        _isJumping = true;
    }

    public void TouchRotateStart(STTouch touch)
    {
        // Style1 records the screen angle between the food's center and the finger, and Style2
        // only resets its smoothing. Both save the start rotation that TouchRotateEnd compares
        // against.
        if (PlatingTool.RotationStyle == PlatingTool.FoodRotationStyle.Style1)
        {
            Vector2 pos = (Vector2)_mainCamera.WorldToScreenPoint(transform.position);
            _initTouchAngle = PositionAngle(pos, touch.Position);
            _prevTouchAngle = _initTouchAngle;
            _currentTouchAngle = 0f;
        }
        else if (PlatingTool.RotationStyle == PlatingTool.FoodRotationStyle.Style2)
        {
            _touchDeltaSmooth = Vector2.zero;
        }
        _initRotationOnLift = transform.rotation;
        _isRotating = true;
    }

    public void TouchRotateUpdate(STTouch touch)
    {
        if (PlatingTool.RotationStyle == PlatingTool.FoodRotationStyle.Style1)
        {
            Vector2 posScreen = (Vector2)_mainCamera.WorldToScreenPoint(transform.position);
            float curTouchAngle = PositionAngle(posScreen, touch.Position);
            // The delta is wrapped into the range -180 to 180 so crossing the atan2 seam does not
            // spin the food; for example, going from 170 to -170 gives -340, which becomes +20.
            float rotateDelta = curTouchAngle - _prevTouchAngle;

            if (rotateDelta > 180f)
            {
                rotateDelta -= 360f;
            }
            else if (rotateDelta < -180f)
            {
                rotateDelta += 360f;
            }

            _currentTouchAngle += rotateDelta;

            // Rotates about world forward through the food's own position, while
            // _currentTouchAngle keeps the unwrapped total for GetRotationAmount.
            transform.RotateAround(transform.position, Vector3.forward, rotateDelta);
            _prevTouchAngle = curTouchAngle;
        }
        else if (PlatingTool.RotationStyle == PlatingTool.FoodRotationStyle.Style2)
        {
            // metroid dread rotation
            Vector2 normalizedCurPos = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
            Vector2 normalizedPrevPos = new Vector2(touch.PrevPosition.x / Screen.width, touch.PrevPosition.y / Screen.height);

            // Screen positions are normalized, so the previous-to-current delta is a fraction of
            // the screen. The smoothed delta times 360 gives degrees per frame about world right
            // and up, pre-multiplied so the axes stay in world space.
            Vector2 delta = (normalizedPrevPos - normalizedCurPos);
            _touchDeltaSmooth = Vector2.Lerp(_touchDeltaSmooth, delta, 12f * Time.deltaTime);
            Quaternion rotX = Quaternion.AngleAxis(_touchDeltaSmooth.y * 360f, Vector3.right);
            Quaternion rotY = Quaternion.AngleAxis(_touchDeltaSmooth.x * 360f, Vector3.up);

            Quaternion rotation = transform.rotation;
            transform.rotation = rotX * rotY * rotation;
        }
    }

    public void TouchRotateEnd(STTouch touch)
    {
        // Compares raw quaternion x and y components, not angles, against 0.2 to decide whether a
        // meaningful rotation happened.
        if (Mathf.Abs(_initRotationOnLift.y - transform.rotation.y) > 0.2f || Mathf.Abs(_initRotationOnLift.x - transform.rotation.x) > 0.2f)
        {
            Tracking.TrackedPlayerActions[Tracking.PlayerActions.IngredientRotation] = "Yes";
        }

        _isRotating = false;
    }

    float PositionAngle(Vector2 pos1, Vector2 pos2)
    {
        // The direction from pos2 to pos1 in degrees, negated, so it lies in the range -180 to
        // 180.
        return -Mathf.Atan2(pos1.y - pos2.y, pos1.x - pos2.x) * 180f / Mathf.PI;
    }

    // getters

    public bool IsJumping()
    {
        return _isJumping;
    }

    public bool IsRotating()
    {
        return _isRotating;
    }

    public bool IsAnimatingTargetPosition()
    {
        return _isAnimatingTargetPosition;
    }

    public bool IsBeingPlated()
    {
        return _platingWeight < 1f; 
    }

    public float GetRotationAmount()
    {
        // In turns; for example, an accumulated 540 degrees returns 1.5.
        return _currentTouchAngle / 360f;
    }

    public float GetInitTouchAngle()
    {
        return _initTouchAngle;
    }

    // ingredient hover

    public void HoverStart(PlatingFood rotatingFood)
    {
        // Records this food's offset and direction from the rotating food, then detaches it so
        // HoverUpdate can move it in world space. _parentTransform is kept, so Update keeps
        // running but skips positioning while _isHovering is set.
        _hoverStartPos = transform.position;
        _hoverStartLocalPos = (transform.position - rotatingFood.transform.position);
        _hoverStartDir = (transform.position - rotatingFood.transform.position).normalized;
        _hoverStartDirInverse = (rotatingFood.transform.position - transform.position).normalized;
        transform.parent = null;
        _hasDetectedSurfaceOfParent = false;
        _isHovering = true;
    }

    public void HoverUpdate(PlatingFood rotatingFood)
    {
        if (!_isHovering) return;

        // Follows the rotating food at the offset recorded in HoverStart.
        Vector3 tentativeHoverNewParentPosition = rotatingFood.transform.position + _hoverStartLocalPos;
        Vector3 hoverNewParentPosition = tentativeHoverNewParentPosition;

        // find closest point in the object of the threshold vertex to where we are
        Vector3 thresholdVertexPosition = FindClosestVertexPositionFromPosition(rotatingFood.transform.position);
        // The distance from this food to its vertex nearest the other food's center, used as
        // clearance so the food rests above the surface rather than in it.
        float dist = Vector3.Distance(transform.position, thresholdVertexPosition);

        // A ray cast straight down from 10 units above tests for a top surface; on a hit, the food
        // sits 0.1 plus the clearance above the hit point.
        Ray ray = new Ray(tentativeHoverNewParentPosition + new Vector3(0f, 10, 0), Vector3.down);
        if (rotatingFood.meshCollider.Raycast(ray, out RaycastHit hitInfo, 100f))
        {
            _hoverParentHitPoint = hitInfo.point;
            _hoverParentNormal = hitInfo.normal;
            _hoverMoveDir = Vector3.up;
            hoverNewParentPosition = hitInfo.point + (_hoverMoveDir * 0.1f) + (_hoverMoveDir * dist);
            _hasDetectedSurfaceOfParent = true;
        }
        else
        {
            // we can only start projecting via stemming lines if we already found the top
            if (!_hasDetectedSurfaceOfParent)
            {
                // we cannot detect the surface, so just dont move
                tentativeHoverNewParentPosition = rotatingFood.transform.position + (transform.position - rotatingFood.transform.position);
            }

            ray = new Ray(tentativeHoverNewParentPosition + _hoverStartLocalPos * 10f, _hoverStartDirInverse);
            if (rotatingFood.meshCollider.Raycast(ray, out hitInfo, 100f))
            {
                _hoverParentHitPoint = hitInfo.point;
                _hoverParentNormal = hitInfo.normal;
                _hoverMoveDir = _hoverStartDir;
                hoverNewParentPosition = hitInfo.point + (_hoverMoveDir * 0.1f) + (_hoverMoveDir * dist);
                _hasDetectedSurfaceOfParent = true;
            }
            else
            {
                _hasDetectedSurfaceOfParent = false;
            }
        }
        // Eases toward the goal with a small bob of 0.01 amplitude at 4 radians per second along
        // the move direction.
        transform.position = Vector3.Lerp(transform.position, hoverNewParentPosition + _hoverMoveDir * 0.01f * Mathf.Sin(Time.time * 4f), 12f * Time.deltaTime);
    }

    public bool HoverEnd(PlatingFood rotatingFood)
    {
        // Reattaches to the saved parent and reseeds _movingPosition so Update's ease continues
        // from here.
        transform.parent = _parentTransform;
        // stack top layer property resolution
        Vector3 thresholdVertexPosition = FindClosestVertexPositionFromPosition(rotatingFood.transform.position);
        float dist = Vector3.Distance(transform.position, thresholdVertexPosition);
        
        _movingPosition = transform.localPosition;

        // if we detected a surface, we are moving up, else if we did not, stay in position
        if (_hasDetectedSurfaceOfParent)
        {
            // With a surface hit, the target is the last hit point plus the clearance along the
            // last move direction. Otherwise, the rotating food's vertex closest to this food is
            // used as the anchor. A weight of 0 replays the plating ease, and the return value
            // tells the caller whether a surface was found.
            _targetPosition = _parentTransform.InverseTransformPoint(_hoverParentHitPoint + (_hoverMoveDir * dist));
        }
        else
        {
            _hoverParentHitPoint = rotatingFood.FindClosestVertexPositionFromPosition(transform.position);
            _targetPosition = _parentTransform.InverseTransformPoint(_hoverParentHitPoint + (_hoverMoveDir * dist));
        }

        _platingWeight                  = 0; // reanimate
        _isHovering                     = false;

        return _hasDetectedSurfaceOfParent;
    }

    public void AddAccessory(PlatingFoodAccessory accessory)
    {
        // Numbering starts at 1 and follows the list count. An accessory already in the list is
        // not added twice, but it still gets a new index and is reparented.
        accessory.stackIndex = _accessories == null ? 1 : _accessories.Count + 1;
        if (_accessories == null)
        {
            _accessories = new List<PlatingFoodAccessory>();
        }
        if (!_accessories.Contains(accessory))
        {
            _accessories.Add(accessory);
        }
        accessory.transform.parent = parentingTransform;
    }

    public void RemoveAccessory(PlatingFoodAccessory accessory)
    {
        if (_accessories == null || !_accessories.Contains(accessory)) return;

        _accessories.Remove(accessory);
    }

    public void RemoveBottomAccessory()
    {
        if (_accessories == null || _accessories.Count == 0) return;

        // The oldest accessory is made to disappear, removed from the station's accessory manager
        // and dropped from this list, in that order.
        PlatingFoodAccessory accessory = _accessories[0];
        if (accessory != null)
        {
            accessory.Disappear(false);
            (Game.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation).accessoryManager.RemoveAccessoryFromScene(accessory);
            RemoveAccessory(accessory);
        }
    }

    public void RemoveAllAccessories()
    {
        if (_accessories == null) return;

        // Walks backward and makes each accessory disappear. The list is then cleared and nulled,
        // so a later AddAccessory starts a fresh list with numbering from 1.
        for (int j = _accessories.Count-1; j > -1; j--)
        {
            if (j < 0 || j > _accessories.Count - 1) break; 
            PlatingFoodAccessory accessory = _accessories[j];
            if (accessory != null)
            {

                accessory.Disappear(false);
            }
        }
        _accessories.Clear();
        _accessories = null;
    }

    public PlatingFoodAccessory GetBottomAccessory()
    {
        if (_accessories == null || _accessories.Count == 0) return null;
        return _accessories[0];
    }

    public int GetAccessoriesCount()
    {
        if (_accessories == null) return 0;
        return _accessories.Count;
    }

    // references

    public Vector3 FindClosestVertexPositionFromPosition(Vector3 position)
    {
        // A brute-force search over every mesh vertex in world space. Mesh.vertices returns a
        // copied array on each call, and a mesh with no vertices yields Vector3.zero.
        Vector3 closestPosition = Vector3.zero;
        float minDistance = Mathf.Infinity;
        Vector3[] vertices = meshFilter.sharedMesh.vertices;
        for (int j = 0; j < vertices.Length; j++)
        {
            Vector3 globalVertex = transform.TransformPoint(vertices[j]);
            float dist = Vector3.Distance(globalVertex, position);
            if (dist < minDistance)
            {
                closestPosition = globalVertex;
                minDistance = dist;
            }
        }
        return closestPosition;
    }

    // returns the global position of the current target position in the grid cell
    public Vector3 GetGlobalTargetPosition()
    {
        // Falls back to the current world position when the food has no parent, because the target
        // is stored in the parent's local space.
        if (_parentTransform == null) return transform.position;
        return _parentTransform.TransformPoint(_targetPosition);
    }
}
