/*
 * Runs one sticker-style accessory through its life on the plating screen. It grows and rises into
 * its box, faces the camera while idle, follows a touch while dragged, snaps onto a food or onto
 * another accessory when released, and flies off under gravity when removed. Update branches on a
 * LifeState, and the touch callbacks switch that state. InitSticker must run before anything else,
 * because it caches the references, timings, curves and property block that every other method
 * uses. Attachment forms a tree: attachedToFood and attachedToAccessory point up,
 * _attachedAccessories lists the children, and Disappear and the rendering switches cascade down
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.Rendering;

public class PlatingFoodAccessory : MonoBehaviour
{
    private enum InteractionState
    {
        None,
        Moving,
        RotatingScaling,
    }
    /// <summary>
    /// Update branches on this value. The default None makes Update do nothing until Appear or a
    /// drag start assigns another state.
    /// </summary>
    private enum LifeState
    {
        None,
        Appearing,
        IdlingInBox,
        Dragged,
        Placed,
        Disappearing,
    }

    [Header("References")]
    public Collider colliderRef;
    public Transform graphicTransform;
    private Renderer _renderer;
    private GameObject _gameObject;
    private GameObject _graphicGameObject;
    private PlatingTool _platingTool;
    private PlatingFoodAccessoryManager _accessoryManager;
    private PlatingFoodAccessoryBox _accessoryBox;
    private AnimationCurveHub.Accessories _curves;
    private AudioHubRestaurant.Presentation _audio;
    private Camera _mainCamera;
    private Transform _cameraTransform;
    [NonSerialized] public SelectionGUI selectionGui;
    [NonSerialized] public AccessoryDragger dragger;
    [NonSerialized] public PlatingFood attachedToFood;
    [NonSerialized] public PlatingFoodAccessory attachedToAccessory;
    /// <summary>
    /// Accessories stacked on this one. The list is created lazily by AttachAccessory, so null
    /// means none was ever attached.
    /// </summary>
    private List<PlatingFoodAccessory> _attachedAccessories;
    /// <summary>
    /// Snapshot taken at drag start so the whole stack can be scaled, re-enabled or removed
    /// together. It is cleared in EndPositionTouch.
    /// </summary>
    private PlatingFoodAccessory[] _draggedAccessoryChildren;
    private LayerMask _placingMask;

    [Header("Settings")]
    public Vector3 boxOffset = Vector3.up;
    /// <summary>
    /// While in the box the graphic is scaled to initGraphicScale times this value. Once placed,
    /// Update scales it from initGraphicScale instead.
    /// </summary>
    public float boxGraphicScale = 1f;
    /// <summary>
    /// Set 0.2 below idlingInBoxPosition in InitSticker, so the accessory rises into place as it
    /// appears.
    /// </summary>
    [NonSerialized] public Vector3 appearInBoxPosition;
    [NonSerialized] public Vector3 idlingInBoxPosition;
    /// <summary>
    /// Downward acceleration applied to _velocity while Disappearing.
    /// </summary>
    private float _gravity = 10f;
    [NonSerialized] public Quaternion initAppearRotation;
    [NonSerialized] public Vector3 initTransScale;
    [NonSerialized] public Vector3 initGraphicScale;
    [NonSerialized] public Vector3 initDisappearPosition;
    [NonSerialized] public Vector3 initDisappearScale;
    /// <summary>
    /// Twist around the local forward axis from the rotate gesture. It is multiplied after the
    /// surface or camera orientation, so it spins the sticker around the surface normal.
    /// </summary>
    private Quaternion _zRot = Quaternion.identity;
    private float _scaleMultiplier = 1f;
    /// <summary>
    /// Range that SetScaleMultiplier clamps _scaleMultiplier into, so a sticker can shrink to half
    /// or grow to one and a half of its initial world scale.
    /// </summary>
    private Vector2 _scaleMinMax = new Vector2(0.5f, 1.5f);
    /// <summary>
    /// Chooses between destroying and deactivating at the end of the disappear animation. It also
    /// decides whether Disappear unparents the object first.
    /// </summary>
    [NonSerialized] public bool isInstance;
    /// <summary>
    /// Passed to the stacking sound and used as the phase offset of the removal shake.
    /// TryReplaceOnFood sets it to 1.
    /// </summary>
    [NonSerialized] public int stackIndex;

    private LifeState _lifeState;
    private InteractionState _interactionState;
    /// <summary>
    /// Becomes true once this accessory is attached to a food. PositionTouchEnd reads it to decide
    /// whether the box should produce another accessory.
    /// </summary>
    private bool _wasPlaced;
    private float _timeStartedDragging;
    private STTouch _positionTouch;
    private STTouch _rotationTouch;
    /// <summary>
    /// Progress values named with T run from 0 to 1 and advance by deltaTime divided by the
    /// matching total time.
    /// </summary>
    private float _totalAppearTime;
    private float _appearT;
    private float _totalDisappearTime;
    private float _disappearT;
    private float _touchStartT;
    private float _touchEndT;
    private float _placedT;
    private float _totalPlaceTime;
    private Vector3 _velocity;
    private Transform _placedTransform;
    private Vector3 _targetLocalPosition;
    private float _prevTouchAngle;
    private float _currentTouchAngle;
    private bool _isRotatingScaling;
    private float _prevTouchDist;
    private bool _isBounceHinting;
    private float _bounceHintT;
    private float _bounceHintCurveEval;
    private float _bounceHintMultiplier;
    private MaterialPropertyBlock _propBlock;
    private float _highlightAmount;
    private float _highlightT;
    private float _highlightCurveDuration;
    private bool _isHighlighting;
    private float _highlightStartTime;
    private float _stackRemovalHighlightAmount;
    private float _stackRemovalHighlightT;
    private bool _isStackRemovalHighlighting;
    private float _stackRemovalHighlightStartTime;
    private Vector3 _stackRemovalShakePosition;
    private float _stackRemovalWeight;
    private PlatingFood _lastBouncedFood;
    private PlatingFoodAccessory _lastBouncedSticker;
    /// <summary>
    /// Viewport distance change from the latest TouchRotateUpdate. Update applies it to the dragged
    /// children and then zeroes it, so each delta is applied only once.
    /// </summary>
    private float _lastTouchDistDeltaAffectingChildren;

    private void Update()
    {
        // Nothing animates until Appear or PostitionTouchStart moves the accessory out of None.
        if (_lifeState == LifeState.None) return;

        if (_lifeState == LifeState.Appearing)
        {
            // Appear starts _appearT at minus waitTime, so the delay passes while t is negative
            // and the graphic stays at the zero scale Appear set. For example, with a waitTime of
            // 0.5 and a total time of 1 s, nothing is drawn for half a second.
            if (_appearT < 1f)
            {
                // With a total time of 0.4 s at 60 fps, each frame adds about 0.042, so t reaches
                // 1 after roughly 24 frames. AppearEnd then fires once.
                _appearT += Time.deltaTime / _totalAppearTime;
                if (_appearT > 1f)
                {
                    _appearT = 1f;
                    AppearEnd();
                }
            }
            if (_appearT > 0f)
            {
                float scaleCurveEval = _curves.appearScaleCurve.Evaluate(_appearT);
                // LerpUnclamped lets curve values above 1 overshoot the target scale for a pop
                // effect.
                graphicTransform.localScale = Vector3.LerpUnclamped(Vector3.zero, initGraphicScale * boxGraphicScale, scaleCurveEval);

                float appearCurveEval = _curves.appearCurve.Evaluate(_appearT);
                transform.position = Vector3.LerpUnclamped(appearInBoxPosition, idlingInBoxPosition + boxOffset, appearCurveEval);

                // LookRotation of the camera position minus this position points forward at the
                // camera. Slerping by _appearT turns the sticker from its spawn rotation to face
                // the camera as it rises.
                Quaternion camLookRot = Quaternion.LookRotation(_cameraTransform.position - transform.position);
                transform.rotation = Quaternion.Slerp(initAppearRotation, camLookRot, _appearT);
            }
        }
        else if (_lifeState == LifeState.IdlingInBox)
        {
            // Here _appearT is 1, so this equals the camera-facing rotation. It is recomputed
            // every frame so the sticker keeps facing the camera if the camera moves.
            Quaternion camLookRot = Quaternion.LookRotation(_cameraTransform.position - transform.position);
            transform.rotation = Quaternion.Slerp(initAppearRotation, camLookRot, _appearT);
        }
        else if (_lifeState == LifeState.Dragged)
        {
            if (_positionTouch != null)
            {
                RaycastHit hit;
                // The sphere cast uses the shifted ray from TouchRay and is limited to 100 units
                // and the placement mask. Disabled colliders of the dragged stack cannot be hit.
                if (Physics.SphereCast(TouchRay(_positionTouch), PlatingTool.SphereCastWidthStickers, out hit, 100f, _placingMask))
                {
                    int layer = hit.transform.gameObject.layer;

                    // Only food hits return a lift, from BounceHintFood. Accessory hits only
                    // trigger highlight and bounce feedback.
                    float bounceHintOffset = 0f;
                    if (layer == PlatingFoodAccessoryManager.PlatingFoodLayer)
                    {
                        bounceHintOffset = BounceHintFood(hit.collider as MeshCollider);
                    }
                    else if (layer == PlatingFoodAccessoryManager.AccessoryLayer)
                    {
                        TryHighligtBounceOtherAccessory(hit.collider);
                    }

                    // The preview floats 0.03 along the surface normal plus the food lift. For
                    // example, a second frame over an ordinary food adds 0.015, giving 0.045 in
                    // total.
                    Vector3 pos = hit.point + hit.normal * (0.03f + bounceHintOffset);
                    // While a second finger rotates or scales, the position is frozen so that
                    // gesture only twists and resizes.
                    if (!_isRotatingScaling)
                    {
                        if (pos.y < PlatingTool.MinVertical) pos.y = PlatingTool.MinVertical;
                        // A factor of 12 times deltaTime moves about a fifth of the remaining
                        // distance each frame at 60 fps, which smooths the touch jitter.
                        transform.position = Vector3.Lerp(transform.position, pos, 12f * Time.deltaTime);
                    }

                    // Using the normal as both forward and up aligns the sticker with the surface.
                    // _zRot then spins it around that normal.
                    Quaternion surfaceRot = Quaternion.LookRotation(hit.normal, hit.normal);
                    transform.rotation = Quaternion.Slerp(transform.rotation, surfaceRot * _zRot, 20f * Time.deltaTime);
                }
                else
                {
                    // When the cast hits nothing, the accessory follows the dragger's world point
                    // at depth and faces the camera.
                    if (!_isRotatingScaling) transform.position = Vector3.Lerp(transform.position, dragger.touchWorldPositionInDepth, 12f * Time.deltaTime);

                    Quaternion camLookRot = Quaternion.LookRotation(_cameraTransform.position - transform.position);
                    transform.rotation = Quaternion.Slerp(transform.rotation, camLookRot * _zRot, 30f * Time.deltaTime);

                    // Clearing this means that re-entering the same food triggers its bounce hint
                    // and sound again.
                    _lastBouncedFood = null;
                }

                if (_isRotatingScaling)
                {
                    SetLossyScale();

                    if (_draggedAccessoryChildren != null)
                    {
                        for (int i = 0; i < _draggedAccessoryChildren.Length; i++)
                        {
                            PlatingFoodAccessory draggedAccessoryChild = _draggedAccessoryChildren[i];
                            // Each child receives the same distance delta as the parent, so a
                            // stacked group grows and shrinks together.
                            draggedAccessoryChild.SetScaleMultiplier(_lastTouchDistDeltaAffectingChildren);
                            draggedAccessoryChild.SetLossyScale();
                        }

                        // Zeroed after use, so a frame without TouchRotateUpdate changes no
                        // child's scale.
                        _lastTouchDistDeltaAffectingChildren = 0f;
                    }
                }
            }
        }
        else if (_lifeState == LifeState.Placed)
        {
            if (_placedT < 1f)
            {
                _placedT += Time.deltaTime / _totalPlaceTime;
                if (_placedT > 1f) _placedT = 1f;

                float curveEval = _curves.placeCurve.Evaluate(_placedT);
                graphicTransform.localScale = initGraphicScale * curveEval;
            }

            bool shaderPropsChanged = false;

            // Highlights switch off 0.1 s after the last HighlightStacking or HighlightRemoval
            // call. A hovering dragger must therefore call them every frame to keep them lit.
            if (Time.time - _highlightStartTime > 0.1f)
            {
                _isHighlighting = false;
            }

            if (_isHighlighting)
            {
                // The modulo by the curve's duration loops the highlight curve for as long as
                // highlighting continues.
                _highlightT = (_highlightT + Time.deltaTime) % _highlightCurveDuration;
                _highlightAmount = _curves.highlightCurve.Evaluate(_highlightT);
                shaderPropsChanged = true;
            }
            else
            {
                if (_highlightAmount > 0f)
                {
                    // When highlighting stops, the amount fades linearly at 1 per second, so a
                    // full highlight takes one second to clear.
                    _highlightAmount -= Time.deltaTime;
                    if (_highlightAmount < 0f) _highlightAmount = 0f;
                    shaderPropsChanged = true;
                }
            }

            if (Time.time - _stackRemovalHighlightStartTime > 0.1f)
            {
                _isStackRemovalHighlighting = false;
            }

            if (_isStackRemovalHighlighting)
            {
                _stackRemovalHighlightT = (_stackRemovalHighlightT + Time.deltaTime) % _highlightCurveDuration;
                _stackRemovalHighlightAmount = _curves.highlightCurve.Evaluate(_stackRemovalHighlightT);

                // The shake weight ramps from 0 to 1 over one second of continuous removal
                // highlighting.
                if (_stackRemovalWeight < 1f) {
                    _stackRemovalWeight += Time.deltaTime;
                    if (_stackRemovalWeight > 1f) _stackRemovalWeight = 1f;
                }

                // The sideways offset is a sine of amplitude 0.01 at 12 radians per second. Adding
                // stackIndex shifts the phase, so stacked items do not shake in unison.
                _stackRemovalShakePosition.x = Mathf.Sin(stackIndex + Time.time * 12f) * 0.01f * _stackRemovalWeight;
                shaderPropsChanged = true;
            }
            else
            {
                if (_stackRemovalHighlightAmount > 0f)
                {
                    _stackRemovalHighlightAmount -= Time.deltaTime;
                    if (_stackRemovalHighlightAmount < 0f) _stackRemovalHighlightAmount = 0f;
                    shaderPropsChanged = true;
                }

                // After the removal highlight stops, the weight eases toward 0 and scales the
                // stored offset down with it.
                _stackRemovalWeight = Mathf.Lerp(_stackRemovalWeight, 0f, 8f * Time.deltaTime);
                _stackRemovalShakePosition.x *= _stackRemovalWeight;
            }

            // The property block is pushed only when a highlight value changed, so idle placed
            // stickers skip the renderer call.
            if (shaderPropsChanged) { SetPropertyBlock(); }

            if (_isBounceHinting)
            {
                // Doubling deltaTime makes one bounce hint last half a second, after which it
                // resets for the next BounceHint.
                _bounceHintT = _bounceHintT + Time.deltaTime * 2f;
                _bounceHintCurveEval = _curves.bounceHintCurve.Evaluate(_bounceHintT);
                _bounceHintMultiplier = Mathf.Lerp(_bounceHintMultiplier, 1f, 8f * Time.deltaTime);

                if (_bounceHintT > 1f)
                {
                    _bounceHintT = 0f;
                    _isBounceHinting = false;
                }
            }

            // The bounce adds the same amount to all three axes of the base graphic scale.
            Vector3 bounceHintScaleMovement = Vector3.one * _bounceHintCurveEval * _bounceHintMultiplier;
            graphicTransform.localScale = initGraphicScale + bounceHintScaleMovement;

            // The target is in the parent's local space, so the sticker stays on a food or
            // accessory that moves. The lerp eases it onto the spot chosen at release.
            transform.localPosition = Vector3.Lerp(transform.localPosition, _targetLocalPosition, 12f * Time.deltaTime);

            Vector3 position = transform.position;
            // After easing, the world height is clamped to PlatingTool.MinVertical so the sticker
            // never sinks below that level.
            if (position.y < PlatingTool.MinVertical)
            {
                position.y = PlatingTool.MinVertical;
                transform.position = position;
            }
        }
        else if (_lifeState == LifeState.Disappearing)
        {
            if (_disappearT < 1f)
            {
                // At t equal to 1, DisappearEnd hides or destroys the object. The return skips
                // this frame's remaining motion.
                _disappearT += Time.deltaTime / _totalDisappearTime;
                if (_disappearT > 1f)
                {
                    _disappearT = 1f;
                    DisappearEnd();
                    return;
                }

                float curveEval = _curves.disappearScaleCurve.Evaluate(_disappearT);
                graphicTransform.localScale = Vector3.LerpUnclamped(initDisappearScale, Vector3.zero, curveEval);
            }

            // Simple ballistic fall: Disappear sets 3 units per second upward plus a random
            // sideways speed, and gravity 10 removes the upward speed after 0.3 s.
            _velocity += Vector3.down * _gravity * Time.deltaTime;
            Vector3 newPosition = transform.position + _velocity * Time.deltaTime;
            transform.position = newPosition;
        }
    }

    /// <summary>
    /// Return the additional food height offset of food stacking
    /// </summary>
    public float BounceHintFood(MeshCollider meshCollider)
    {
        // Finds the food on the plate whose mesh collider was hit. On the first frame over a food,
        // it bounces that food, plays the stacking sound and returns 0. On later frames over the
        // same food, it highlights stacking, flags the bottom accessory for removal once the food
        // holds MaxAccessoriesOnFood, and returns the lift from CheckExtraOffset.
        float extraOffset = 0f;
        bool bounced = false;
        int stackIndex = 0;

        // The loop breaks only in the first-bounce branch. The repeat branch keeps scanning the
        // remaining foods.
        for (int i = 0; i < _platingTool.platingFoodsOnPlate.Count; i++)
        {
            PlatingFood platingFood = _platingTool.platingFoodsOnPlate[i];
            if (platingFood.meshCollider == meshCollider)
            {
                if (platingFood != _lastBouncedFood)
                {
                    _lastBouncedFood = platingFood;
                    _lastBouncedSticker = null;
                    platingFood.BounceHint();
                    bounced = true;
                    stackIndex = platingFood.stackIndex;
                    break;
                }
                else
                {
                    platingFood.HighlightStacking();

                    if (platingFood.GetAccessoriesCount() >= PlatingTool.MaxAccessoriesOnFood)
                    {
                        PlatingFoodAccessory bottomAccessory = platingFood.TryGetBottomAccessory();
                        if (bottomAccessory != null) bottomAccessory.HighlightRemoval();
                    }

                    extraOffset = CheckExtraOffset(platingFood.foodInstance);
                }
            }
        }

        // The sound plays once for each newly entered food, pitched by that food's stackIndex.
        if (bounced)
        {
            _platingTool.PlayStackIndicationSound(stackIndex, transform.position);
        }

        return extraOffset;
    }

    private float CheckExtraOffset(FoodInstance foodInstance)
    {
        // Default lift is 0.015. It becomes 0.1 only for an urchin that has at least one
        // attachment and is not an extrusion.
        float extraOffset = 0.015f;
        if (foodInstance != null && foodInstance.blueprint.Type == FoodType.URCHIN && foodInstance.foodAttachments != null && foodInstance.foodAttachments.Count > 0 && !foodInstance.isExtrusion) extraOffset = 0.1f;
        return extraOffset;
    }

    private void TryHighligtBounceOtherAccessory(Collider compareCollider)
    {
        // Scans each food on the plate for an accessory owning the hit collider and stops at the
        // first match. That accessory is highlighted every frame, but it bounces and plays its
        // sound only when it differs from the last sticker hovered. Clearing _lastBouncedFood
        // makes a return to the food bounce again.
        for (int i = 0; i < _platingTool.platingFoodsOnPlate.Count; i++)
        {
            PlatingFoodAccessory accessoryHit = _platingTool.platingFoodsOnPlate[i].TryGetAccessoryWithCollider(compareCollider);
            if (accessoryHit != null)
            {
                accessoryHit.HighlightStacking();

                if (accessoryHit != _lastBouncedSticker)
                {
                    accessoryHit.BounceHint();
                    _lastBouncedSticker = accessoryHit;
                    _lastBouncedFood = null;

                    _platingTool.PlayStackIndicationSound(accessoryHit.stackIndex, accessoryHit.graphicTransform.position);
                }

                // When the hovered accessory's food is full, the food's bottom accessory gets the
                // removal highlight and shake.
                if (accessoryHit.attachedToFood.GetAccessoriesCount() >= PlatingTool.MaxAccessoriesOnFood)
                {
                    PlatingFoodAccessory bottomAccessory = accessoryHit.attachedToFood.TryGetBottomAccessory();
                    if (bottomAccessory != null) bottomAccessory.HighlightRemoval();
                }

                break;
            }
        }
    }

    public void SetScaleMultiplier(float touchDelta)
    {
        // The delta is doubled and then clamped. For example, a multiplier of 1 plus a finger
        // moving 0.1 of the viewport further away gives 1.2, and larger moves stop at 1.5.
        _scaleMultiplier += touchDelta * 2f;
        _scaleMultiplier = Mathf.Clamp(_scaleMultiplier, _scaleMinMax.x, _scaleMinMax.y);
    }

    public void SetLossyScale()
    {
        // Resetting local scale to one makes lossyScale equal the parent chain's world scale, so
        // dividing cancels the parents. Example: parent scale 2 and initTransScale 0.5 give a
        // local scale of 0.25 and a world scale of 0.5 before the multiplier.
        transform.localScale = Vector3.one;
        Vector3 lossyInverse = new Vector3(initTransScale.x / transform.lossyScale.x, initTransScale.y / transform.lossyScale.y, initTransScale.z / transform.lossyScale.z);
        transform.localScale = lossyInverse * _scaleMultiplier;
    }

    public void InitSticker(PlatingFoodAccessoryBox accessoryBox, bool setActive = true)
    {
        // Caches everything that Update and the touch handlers use, so it must run before Appear
        // or any touch. The graphic stays on DoNotShowOnPhotoLayer until placement moves it to
        // AccessoryLayer.
        _gameObject = gameObject;
        _graphicGameObject = graphicTransform.gameObject;
        _renderer = graphicTransform.GetComponent<Renderer>();
        _graphicGameObject.layer = PlatingFoodAccessoryManager.DoNotShowOnPhotoLayer;

        idlingInBoxPosition = accessoryBox.stickerRootTransform.position;
        appearInBoxPosition = idlingInBoxPosition - new Vector3(0f, 0.2f);
        initAppearRotation = transform.rotation;
        // Stored as the world scale, so SetLossyScale can keep the same on-screen size after
        // reparenting.
        initTransScale = transform.lossyScale;
        initGraphicScale = graphicTransform.localScale;

        _accessoryManager = accessoryBox.accessoryManager;
        _accessoryBox = accessoryBox;

        // A lot more dependencies and localFiends there to store lots of useful reference to avoid getter by strings
        _curves = _accessoryBox.curves;
        _audio = _accessoryBox.audioHub;
        _mainCamera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
        _cameraTransform = _accessoryBox.accessoryManager.cameraTransform;
        _totalAppearTime = _accessoryBox.accessoryManager.accessoryAppearTime;
        _totalDisappearTime = _accessoryBox.accessoryManager.accessoryDisappearTime;
        _totalPlaceTime = _accessoryBox.accessoryManager.accessoryPlaceTime;
        _placingMask = _accessoryBox.accessoryManager.accessoryPlacementMask;
        _highlightCurveDuration = _curves.highlightCurve.Duration();
        _propBlock = new MaterialPropertyBlock();
        // Active stickers get FoodAndStickerRenderOffset, and inactive ones get a render offset of
        // 0.
        if (setActive) StartRendering();
        else
        {
            _propBlock.SetFloat(FoodManager.presentationViewRenderOffsetID, 0f);
            _renderer.SetPropertyBlock(_propBlock);
        }

        _gameObject.SetActive(setActive);
    }

    /// <summary>
    /// Recurses into attached accessories so a whole stack switches rendering offset together. It
    /// does nothing before InitSticker has created the block.
    /// </summary>
    public void StartRendering()
    {
        if (_propBlock != null && _renderer != null)
        {
            _propBlock.SetFloat(FoodManager.presentationViewRenderOffsetID, PlatingTool.FoodAndStickerRenderOffset);
            _renderer.SetPropertyBlock(_propBlock);

            if (_attachedAccessories != null)
            {
                for (int i = 0; i < _attachedAccessories.Count; i++)
                {
                    PlatingFoodAccessory attachedAccessory = _attachedAccessories[i];
                    attachedAccessory.StartRendering();
                }
            }
        }
    }

    public void EndRendering()
    {
        if (_propBlock != null && _renderer != null)
        {
            _propBlock.SetFloat(FoodManager.presentationViewRenderOffsetID, 0f);
            _renderer.SetPropertyBlock(_propBlock);

            if (_attachedAccessories != null)
            {
                for (int i = 0; i < _attachedAccessories.Count; i++)
                {
                    PlatingFoodAccessory attachedAccessory = _attachedAccessories[i];
                    attachedAccessory.EndRendering();
                }
            }
        }
    }

    /// <summary>
    /// Writes both highlight amounts into the shared block, which also keeps the render offset set
    /// earlier.
    /// </summary>
    private void SetPropertyBlock()
    {
        _propBlock.SetFloat(FoodManager.stackHighlightAmountID, _highlightAmount);
        _propBlock.SetFloat(FoodManager.stackRemovalHighlightAmountID, _stackRemovalHighlightAmount);
        _renderer.SetPropertyBlock(_propBlock);
    }

    public void BounceHint()
    {
        // Starts the half-second bounce animation that Update runs only in the Placed state.
        _isBounceHinting = true;
    }

    public void HighlightStacking()
    {
        _isHighlighting = true;
        // The timestamp is what keeps the highlight alive. Update drops it 0.1 s after the last
        // call.
        _highlightStartTime = Time.time;
    }

    public void HighlightRemoval()
    {
        _isStackRemovalHighlighting = true;
        _stackRemovalHighlightStartTime = Time.time;
    }

    public void Appear(float waitTime = 0f)
    {
        // Clears the render offset, scales the graphic to zero and sets a negative t so the appear
        // animation can be delayed by waitTime.
        _propBlock.SetFloat(FoodManager.presentationViewRenderOffsetID, 0f);
        _renderer.SetPropertyBlock(_propBlock);
        _lifeState = LifeState.Appearing;
        _appearT = -waitTime;
        graphicTransform.localScale = Vector3.zero;
        _gameObject.SetActive(true);

        // The collider stays off in the box and is switched on only when PositionTouchEnd places
        // the accessory.
        colliderRef.enabled = false;
    }

    private void AppearEnd()
    {
        // Reaching the box clears the render offset of this accessory and any children through
        // EndRendering.
        EndRendering();
        _lifeState = LifeState.IdlingInBox;
    }

    public void Disappear(bool playSound = false)
    {
        // Repeat calls are ignored, so the cascade through children cannot restart a fall already
        // in progress.
        if (_lifeState == LifeState.Disappearing) return;

        if (isInstance)
        {
            // Stops on a destroyed object before touching its transform. Otherwise it unparents,
            // so the fall is not tied to the food it was on.
            if (ReferenceEquals(gameObject, null) || gameObject == null || transform == null) return;
            else transform.parent = null;
        }

        if (playSound) AudioManager.PlayEffect(_audio.stickerFlyingAway, graphicTransform.position);

        _lifeState = LifeState.Disappearing;
        _disappearT = 0f;
        initDisappearPosition = transform.position;
        initDisappearScale = graphicTransform.localScale;

        if (selectionGui != null) selectionGui.Disappear();

        // Launch velocity is 3 up plus a random sideways speed between -1 and 1, used by the
        // Disappearing branch of Update.
        _velocity = Vector3.up * 3f + Vector3.right * UnityEngine.Random.Range(-1f, 1f);

        // The unlink runs before the children are told to disappear. The child loop runs backward,
        // as each child removes itself from _attachedAccessories through DetachAccessory.
        if (attachedToFood != null) attachedToFood.RemoveAccessory(this);
        if (attachedToAccessory != null) attachedToAccessory.DetachAccessory(this);

        if (_attachedAccessories != null)
        {
            for (int i = _attachedAccessories.Count - 1; i >= 0; i--)
            {
                _attachedAccessories[i].Disappear(false);
            }
        }
    }

    /// <summary>
    /// Skips the fly-away animation and goes straight to removal or hiding.
    /// </summary>
    public void DisappearImmediate()
    {
        DisappearEnd();
    }

    private void DisappearEnd()
    {
        // Instances are unregistered from the manager and destroyed, while box accessories are
        // only deactivated.
        if (isInstance)
        {
            _accessoryManager.RemoveAccessoryFromScene(this);
            Destroy(_gameObject);
        }
        else
        {
            _gameObject.SetActive(false);
        }
    }

    public void PostitionTouchStart(STTouch touch)
    {
        // Only one positioning touch is tracked, so a second finger here is ignored and left to
        // the rotate handlers.
        if (_positionTouch != null) return;

        _timeStartedDragging = Time.time;

        touch.Used = true;
        _positionTouch = touch;
        _lifeState = LifeState.Dragged;
        _interactionState = InteractionState.Moving;
        _placedT = 0f;

        // Disabling this collider, and the children's colliders below, keeps the placement sphere
        // cast in Update from hitting the dragged stack itself.
        colliderRef.enabled = false;


        AudioManager.PlayEffect(_audio.stickerTouchDown, touch);

        // Picking up a placed sticker unlinks it from its food and from any parent accessory
        // before it moves.
        if (attachedToFood != null)
        {
            attachedToFood.RemoveAccessory(this);
            attachedToFood = null;
        }
        if (attachedToAccessory != null)
        {
            attachedToAccessory.DetachAccessory(this);
            attachedToAccessory = null;
        }

        if (_attachedAccessories != null && _attachedAccessories.Count > 0)
        {
            // GetComponentsInChildren also returns components on this GameObject and skips
            // inactive children.
            _draggedAccessoryChildren = _gameObject.GetComponentsInChildren<PlatingFoodAccessory>(false);
            if (_draggedAccessoryChildren != null)
            {
                for (int i = 0; i < _draggedAccessoryChildren.Length; i++)
                {
                    PlatingFoodAccessory draggedAccessoryChild = _draggedAccessoryChildren[i];
                    draggedAccessoryChild.colliderRef.enabled = false;
                }
            }
        }

        // The plating tool is looked up from the station manager on the first drag and then
        // reused.
        if (_platingTool == null) _platingTool = (RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation).platingTool;
        selectionGui = _platingTool.GetSelectionGui();
        // Clears any hover glow, so the dragged sticker starts with no highlight.
        _isHighlighting = false;
        _highlightAmount = 0f;
        _stackRemovalHighlightAmount = 0f;
        SetPropertyBlock();
    }

    public void PositionTouchUpdate(STTouch touch)
    {
        // Ignores touches other than the one that started the drag.
        if (touch != _positionTouch) return;

        if (selectionGui.IsEnabled())
        {
            selectionGui.SetPosition(transform.position);
        }

        // The selection GUI shows during a one-finger drag and hides during a tap or a rotate and
        // scale gesture.
        if (!_isRotatingScaling && !touch.Tapped)
        {
            selectionGui.Appear();
        }
        else
        {
            selectionGui.Disappear();
        }
    }

    public void PositionTouchEnd(STTouch touch)
    {
        if (touch != _positionTouch) return;

        // A tap on a dragged or placed sticker removes it. The box produces the next accessory
        // only if this one had never been placed.
        if (touch.Tapped)
        {
            if (_lifeState == LifeState.Dragged || _lifeState == LifeState.Placed)
            {
                Disappear(true);
                if (!_wasPlaced) _accessoryBox.AppearNextAccessory();
                EndPositionTouch();
                return;
            }
        }

        // Captured before the placement below can set _wasPlaced, so the box logic at the end
        // knows whether this drag started from the box.
        bool wasPlaced = _wasPlaced;

        // Default lift for accessory hits. Food hits replace it through CheckExtraOffset.
        float extraOffset = 0.015f;
        RaycastHit hit;
        if (Physics.SphereCast(TouchRay(touch), PlatingTool.SphereCastWidthStickers, out hit, 100f, _placingMask))
        {
            _lifeState = LifeState.Placed;
            int layer = hit.transform.gameObject.layer;

            if (layer == PlatingFoodAccessoryManager.PlatingFoodLayer)
            {
                PlatingFood platingFood = hit.transform.GetComponent<PlatingFood>();
                attachedToFood = platingFood;
                platingFood.AddAccessory(this);
                // The last argument tells the food whether the sticker landed left of its centre.
                platingFood.BounceImpact(0.3f, 1f, transform.position.x < hit.transform.position.x);
                _wasPlaced = true;
                _placedTransform = platingFood.parentingTransform;

                extraOffset = CheckExtraOffset(platingFood.foodInstance);
            }
            else if (layer == PlatingFoodAccessoryManager.AccessoryLayer)
            {
                PlatingFoodAccessory accessory = hit.transform.GetComponent<PlatingFoodAccessory>();
                attachedToAccessory = accessory;
                attachedToAccessory.AttachAccessory(this);

                if (accessory.attachedToFood != null)
                {
                    attachedToFood = accessory.attachedToFood;
                    attachedToFood.AddAccessory(this);
                    attachedToFood.BounceImpact(0.3f, 1f, transform.position.x < hit.transform.position.x);
                    // Parenting to the hit accessory makes the new sticker move with the one it
                    // sits on.
                    transform.parent = hit.transform;
                    _placedTransform = hit.transform;
                    _wasPlaced = true;
                }
            }

            _accessoryManager.AddAccessoryToScene(this);

            Vector3 hitPointClamped = hit.point;
            if (hitPointClamped.y < PlatingTool.MinVertical) hitPointClamped.y = PlatingTool.MinVertical;
            // Converted into _placedTransform's local space, so Update's localPosition lerp lands
            // on the hit point lifted along the normal.
            _targetLocalPosition = _placedTransform.InverseTransformPoint(hitPointClamped + hit.normal * extraOffset);

            if (_accessoryManager.GetAccessoriesInSceneCount() > PlatingTool.MaxAccessoriesOnPlate && _lifeState == LifeState.Disappearing && attachedToAccessory != null && TryReplaceOnFood())
            {
                _lifeState = LifeState.Placed;
                attachedToAccessory.DetachAccessory(this);
                attachedToAccessory = null;
            }

            // When the food holds more than the allowed accessories and this one sits on another
            // accessory, TryReplaceOnFood retargets it onto the food's surface and it leaves the
            // parent accessory.
            if (attachedToFood.GetAccessoriesCount() > PlatingTool.MaxAccessoriesOnFood && attachedToAccessory != null && TryReplaceOnFood())
            {
                attachedToAccessory.DetachAccessory(this);
                attachedToAccessory = null;
            }

            if (_draggedAccessoryChildren != null)
            {
                for (int i = 0; i < _draggedAccessoryChildren.Length; i++)
                {
                    // Restores the colliders switched off at drag start, so the placed stack can
                    // be hit and picked up again.
                    _draggedAccessoryChildren[i].colliderRef.enabled = true;
                }
            }

            colliderRef.enabled = true;
            _graphicGameObject.layer = PlatingFoodAccessoryManager.AccessoryLayer;

            AudioManager.PlayEffect(_audio.stickerPlacedOnFood, touch);
        }
        else
        {
            // A release over nothing throws away every accessory in the dragged stack along with
            // this one.
            if (_draggedAccessoryChildren != null)
            {
                for (int i = 0; i < _draggedAccessoryChildren.Length; i++)
                {
                    _draggedAccessoryChildren[i].Disappear();
                }
            }

            _placedTransform = null;
            Disappear(true);
        }

        // Only drags that began in the box refill it. A placement or a touch under 0.3 s brings up
        // the next accessory, and a longer drag that missed restores the current one.
        if (!wasPlaced)
        {
            if (_wasPlaced || (Time.time - _timeStartedDragging) < 0.3f) //was attached  or just a quick tap
            {
                _accessoryBox.AppearNextAccessory();
            }
            else // was just dragged and quickly hit what's below
            {
                _accessoryBox.AppearCurrentAccessoryAgain();
            }
        }

        EndPositionTouch();
    }

    private void EndPositionTouch()
    {
        // Resets all per-drag state and must run last in every end path, since it drops
        // _positionTouch.
        selectionGui.Disappear();
        _isRotatingScaling = false;
        _draggedAccessoryChildren = null;
        _positionTouch = null;
        _interactionState = InteractionState.None;
    }

    public Vector3 GetTargetLocalPosition()
    {
        return _targetLocalPosition;
    }

    public void SetTargetLocalPosition(Vector3 targetLocalPosition)
    {
        _targetLocalPosition = targetLocalPosition;
    }

    /// <summary>
    /// Manually generate the ray that left the camera but started from the transform on screen positions to render sticker not blocked by finger
    /// </summary>
    private Ray TouchRay(STTouch touch)
    {
        // Applies the dragger's recorded offset between the touch and the sticker, then moves the
        // ray origin 0.22 along the camera's up.
        Ray rayToTouchPosition = touch.ToRay(dragger.initTouchToStickerDelta);
        rayToTouchPosition.origin += SingleBehaviour<SimplyTouch>.Instance.MainCamera.transform.up * 0.22f;
        return rayToTouchPosition;
    }

    public void TouchRotateStart(STTouch touch)
    {
        // Stores the screen angle and viewport distance between the object and this finger as
        // baselines for TouchRotateUpdate. Setting _isRotatingScaling freezes the drag position in
        // Update.
        Vector2 objectScreenPos = _mainCamera.WorldToScreenPoint(transform.position);
        _prevTouchAngle = PositionAngle(objectScreenPos, touch.Position);

        Vector2 objectViewportPos = _mainCamera.WorldToViewportPoint(transform.position);
        // Dividing by the screen size converts pixels to viewport units, so both points are
        // compared in the same 0 to 1 space.
        Vector2 touchViewportPos = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
        _prevTouchDist = Vector2.Distance(objectViewportPos, touchViewportPos);

        _isRotatingScaling = true;
    }

    public void TouchRotateUpdate(STTouch touch)
    {
        Vector2 objectScreenPos = _mainCamera.WorldToScreenPoint(transform.position);
        float rotAngle = PositionAngle(objectScreenPos, touch.Position);
        float oldTouchAngle = rotAngle - _prevTouchAngle;

        // Wraps the step into -180 to 180. For example, a move from 170 to -170 gives -340, which
        // becomes +20, so crossing the seam does not spin the sticker around.
        if (oldTouchAngle > 180) oldTouchAngle -= 360;
        else if (oldTouchAngle < -180) oldTouchAngle += 360;

        // The total twist accumulates across frames and gestures, because _currentTouchAngle is
        // never reset here.
        _currentTouchAngle += oldTouchAngle;
        _zRot = Quaternion.AngleAxis(_currentTouchAngle, Vector3.forward);

        _prevTouchAngle = rotAngle;

        Vector2 objectViewportPos = _mainCamera.WorldToViewportPoint(transform.position);
        Vector2 touchViewportPos = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
        float touchDist = Vector2.Distance(objectViewportPos, touchViewportPos);
        // Moving the finger 0.05 of the viewport further from the sticker raises the multiplier by
        // 0.1, and the children receive the same delta through Update.
        float oldTouchDist = touchDist - _prevTouchDist;
        _lastTouchDistDeltaAffectingChildren = oldTouchDist;
        SetScaleMultiplier(oldTouchDist);
        _prevTouchDist = touchDist;
    }

    public void TouchRotateEnd(STTouch touch)
    {
        // The rotation and scale reached are kept; only the position freeze is released.
        _isRotatingScaling = false;
    }

    float PositionAngle(Vector2 pos1, Vector2 pos2)
    {
        // Angle in degrees of the vector from pos2 to pos1, negated. With an object directly above
        // the touch, Atan2 gives 90 and the method returns -90.
        return -Mathf.Atan2(pos1.y - pos2.y, pos1.x - pos2.x) * 180f / Mathf.PI;
    }

    public void AttachAccessory(PlatingFoodAccessory otherAccessory)
    {
        // The list is created on first use, and duplicate attachments are ignored.
        if (_attachedAccessories == null) _attachedAccessories = new List<PlatingFoodAccessory>();
        if (!_attachedAccessories.Contains(otherAccessory)) _attachedAccessories.Add(otherAccessory);
    }

    public void DetachAccessory(PlatingFoodAccessory otherAccessory)
    {
        // A null list means nothing was ever attached, so there is nothing to remove.
        if (_attachedAccessories == null) return;
        if (_attachedAccessories.Contains(otherAccessory)) _attachedAccessories.Remove(otherAccessory);
    }

    public bool HasAttachedAccessory(PlatingFoodAccessory otherAccessory)
    {
        if (_attachedAccessories == null) return false;
        return _attachedAccessories.Contains(otherAccessory);
    }

    public List<PlatingFoodAccessory> GetAttachedAccessories()
    {
        // Returns the live list, which is null if nothing was ever attached.
        return _attachedAccessories;
    }

    private bool TryReplaceOnFood()
    {
        // Casts only against the food's mesh collider, along a ray starting one unit behind this
        // position and pointing at the food's centre. On a hit, the target becomes that surface
        // point plus 0.015 along the normal in the food's parenting space, the accessory registers
        // with the food, and its stackIndex becomes 1.
        if (attachedToFood == null) return false;

        Vector3 dirReorient = (attachedToFood.transform.position - transform.position).normalized;
        Ray ray = new Ray(transform.position - dirReorient, dirReorient);
        RaycastHit hit2;
        if (attachedToFood.meshCollider.Raycast(ray, out hit2, 100f))
        {
            _placedTransform = attachedToFood.parentingTransform;
            _targetLocalPosition = _placedTransform.InverseTransformPoint(hit2.point + hit2.normal * 0.015f);
            attachedToFood.AddAccessory(this);
            stackIndex = 1;
            return true;
        }

        return false;
    }

    public bool IsIdlingInBox()
    {
        return _lifeState == LifeState.IdlingInBox;
    }

    public bool IsRotating()
    {
        return _isRotatingScaling;
    }
}
