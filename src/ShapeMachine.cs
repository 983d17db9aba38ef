/*
 * Runs a machine that holds one food piece at a time, pulled from a box area, extrudes it along a
 * spinning path into the suction hole, and hands back a shortened piece. Shape finds the nearest
 * eligible piece in the box through FindFood and OnFoodShape, then adds to the extruded length;
 * Tick turns the ratio of extruded to maximum length into the held food's pose. Shape sets
 * _isShaping and _isExtruding, which LateTick reads for the no-food smoke and the body vibration
 * and then clears, so they must be set again before every LateTick. Setup must run before
 * LateSetup and both before any tick.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShapeMachine : ShapeToolGUI
{
    [Header("References")]
    public Collider2D collider;
    public BoxCollider suctionCollider;
    public Transform suctionPivot;
    public Transform particlesPivot;
    public Transform spawnFoodPivot;
    public Transform spawnFullFoodPivot;
    [Header("Food Level Indicator")]
    public AnimationCurve normalizedFoodLevelToScaleCurve;
    [Header("Vibration")]
    public Transform vibrationPivot;
    public Transform bodyPivot;
    public Vector3AnimationCurve vibrationRotationCurve;
    public Vector3AnimationCurve vibrationTranslationCurve;
    /// <summary>
    /// World pose of vibrationPivot captured in Setup; LateTick offsets from it every frame instead
    /// of accumulating.
    /// </summary>
    Vector3 _vibrationStartPosition;
    Quaternion _vibrationStartRotation;
    float _vibrationTime;
    /// <summary>
    /// Both weights ease between 0 and 1 in LateTick; _vibrationWeight scales how fast vibration
    /// time runs and _extrudingWeight scales its amplitude.
    /// </summary>
    float _vibrationWeight;
    float _extrudingWeight;
    [Header("Suction hole")]
    public Transform suctionHole;
    /// <summary>
    /// Suction box bounds captured once in Setup; FindFood rejects pieces whose centres fall
    /// outside them.
    /// </summary>
    Bounds _suctionBounds;
    FoodManager _foodManager;
    TrayManager _trayManager;
    StationManager _stationManager;
    ParticleSystem _noFoodParticles;
    ParticleSystem.MainModule _noFoodParticlesMain;
    ParticleSystem.EmissionModule _noFoodParticlesEmission;
    float _noFoodParticlesRateOverTime;

    ShapePropertyInfo _speedInfo;

    FoodInstance _foodInstance;
    /// <summary>
    /// _foodMaxLength is the held piece's longest extent in world units; _foodExtrudedLength runs
    /// from 0 up to it and their ratio drives Tick.
    /// </summary>
    float _foodMaxLength;
    float _foodExtrudedLength;
    /// <summary>
    /// Pending extra extrusion added by OnCreateSmallShape, drained into _foodExtrudedLength at one
    /// unit per second.
    /// </summary>
    float _foodExtrudedExtra;
    Quaternion _foodStartRotation;
    Quaternion _foodTargetRotation;
    Vector3 _foodStartPosition;
    /// <summary>
    /// Grows from 0 to _extrudeTargetAnimation after a piece is taken, adding up to 0.1 to the
    /// animation; -1 means inactive.
    /// </summary>
    float _extrudeStartAnimationTime = -1f;
    float _extrudeTargetAnimation;

    Vector3 _upAxis;

    bool _isShaping;
    bool _isExtruding;

    float _girth;
    float _twist;
    float _startingGirth;
    float _startingTwist;

    AnimationCurveHub.ShapeMachine _curves;

    /// <summary>
    /// Shared list reused by GetBoxFoods; callers receive this same instance, which is cleared and
    /// refilled on the next refresh.
    /// </summary>
    List<Food> _foodsInBox = new List<Food>();
    float _lastFoodListTime;
    int _foodOnBoxCount;
    float _lastInteractionTime;

    /// <summary>
    /// Maps suction-hole local space to bodyPivot local space as they stood at Setup.
    /// </summary>
    Matrix4x4 _holeLocalToBodyTRS;

    /// <summary>
    /// Game.time of the last forced release; FindFood waits 0.01 after it.
    /// </summary>
    float _releaseFoodTime;

    public override void Setup()
    {
        base.Setup();

        _foodManager = Game.Instance.foodManager;
        _trayManager = Game.Instance.trayManager;
        _stationManager = Game.Instance.stationManager;

        _curves = Game.Instance.animationCurveHub.shapeMachine;

        // Vibration
        if (vibrationPivot != null)
        {
            _vibrationStartPosition = vibrationPivot.position;
            _vibrationStartRotation = vibrationPivot.rotation;
        }

        // Captured once, so later movement of the suction collider does not change these bounds.
        _suctionBounds = suctionCollider.bounds;
        _holeLocalToBodyTRS = bodyPivot.worldToLocalMatrix * suctionHole.localToWorldMatrix;
    }

    public override void LateSetup()
    {
        base.LateSetup();

        // Fetched in LateSetup, after other systems are set up; LateTick uses these modules
        // directly.
        _noFoodParticles = Game.Instance.particleEffectsManager.GetParticleFx(EffectType.ShapeMachineNoFoodSmoke).GetParticleSystem();
        _noFoodParticlesMain = _noFoodParticles.main;
        _noFoodParticlesEmission = _noFoodParticles.emission;
        // Base emission rate, kept so LateTick can scale it without compounding.
        _noFoodParticlesRateOverTime = _noFoodParticlesEmission.rateOverTimeMultiplier;

        _speedInfo = shaperTool.GetShapePropertyInfo(ShapeProperty.ExtrusionSpeed);
    }

    public float GetFoodMaxLength()
    {
        // Remaining length still to extrude, not the full length.
        return _foodMaxLength - _foodExtrudedLength;
    }

    public override void Tick()
    {
        var anim = 0f;
        if (_foodInstance == null) return;

        // Each pass moves dt from the pending extra into the extruded length, so one 0.1 bonus
        // finishes in about 0.1 seconds.
        if (_foodExtrudedExtra > 0f)
        {
            var dt = Game.deltaTime;
            _foodExtrudedExtra -= dt;
            _foodExtrudedLength += dt;
        }

        if (_foodExtrudedLength > _foodMaxLength)
            _foodExtrudedLength = _foodMaxLength;

        // Zero maximum length yields 0 rather than a division result; the NaN check covers any
        // other undefined ratio.
        anim = _foodMaxLength == 0f ? 0f : (_foodExtrudedLength / _foodMaxLength);
        if (float.IsNaN(anim))
            anim = 0f;

        // Adds the short take-over offset on top, so a freshly taken piece starts moving before
        // any extrusion; anim can then exceed 1.
        if (_extrudeStartAnimationTime >= 0f)
        {
            _extrudeStartAnimationTime += Game.deltaTime;
            if (_extrudeStartAnimationTime > _extrudeTargetAnimation) _extrudeStartAnimationTime = _extrudeTargetAnimation;
            anim += _extrudeStartAnimationTime;
        }


        var verticalDisplacement = _curves.suctionFoodVerticalDisplacementCurve.Evaluate(anim);
        // Target point slides along suctionPivot's up axis from 0.5 above the pivot at anim 0 to
        // 0.5 below at anim 1; the curve weights how far the food moves from its start position
        // toward it.
        Vector3 position = Vector3.LerpUnclamped(_foodStartPosition, suctionPivot.position - suctionPivot.up * (-0.5f + (1f * Mathf.Clamp01(anim))), verticalDisplacement);
        // Four full turns per unit of anim around the piece's longest axis; anim 0.5 gives 720
        // degrees.
        Quaternion rotation = Quaternion.AngleAxis((anim) * 360f * 4f, _upAxis);
        // Lerp clamps its factor, so the piece reaches the target orientation at anim 0.5 and only
        // the spin changes after that.
        Quaternion rotationLocal = Quaternion.Lerp(_foodStartRotation, _foodTargetRotation * rotation, (anim) / 0.5f);

        // Re-expresses the position relative to the suction hole, carries it into body space with
        // the Setup-time hole-to-body matrix, then places it with bodyPivot's current transform.
        position = bodyPivot.TransformPoint(_holeLocalToBodyTRS.MultiplyPoint3x4(suctionHole.InverseTransformPoint(position)));
        rotationLocal = bodyPivot.localRotation * rotationLocal;

        var formeFoodTransform = _foodInstance.transform;
        if (formeFoodTransform != null)
            formeFoodTransform.SetPositionAndRotation(position, rotationLocal);
    }

    public override void LateTick()
    {
        base.LateTick();

        // Shaping with nothing held plays looping smoke at the particles pivot.
        if (_isShaping && _foodInstance == null)
        {
            _noFoodParticles.transform.SetPositionAndRotation(particlesPivot.position, particlesPivot.rotation);

            if (!_noFoodParticles.isPlaying)
            {
                _noFoodParticles.gameObject.SetActive(true);
                _noFoodParticlesMain.loop = true;
            }
            // Speed value scales emission from half to double the base rate; Lerp clamps the value
            // to 0..1.
            _noFoodParticlesEmission.rateOverTimeMultiplier = _noFoodParticlesRateOverTime * Mathf.Lerp(0.5f, 2f, _speedInfo.value);
        }
        else if (_noFoodParticlesMain.loop)
        {
            // When smoke stops, Random.Range with int arguments emits 2 or 3 final particles
            // before looping is turned off.
            _noFoodParticles.Emit(Random.Range(2, 4));
            _noFoodParticlesMain.loop = false;
            _noFoodParticles.Stop();
        }

        // Vibration
        if (vibrationPivot != null)
        {
            // Vibration time advances only while weighted, and resets once the weight reaches zero
            // so the next start begins at the curves' origin.
            _vibrationTime += Time.deltaTime * _vibrationWeight;
            if (_vibrationWeight == 0f) _vibrationTime = 0f;

            // Moving at 10 per second, each weight takes 0.1 seconds to go fully on or off.
            _extrudingWeight = Mathf.MoveTowards(_extrudingWeight, _isExtruding ? 1f : 0f, Time.deltaTime * 10f);
            _vibrationWeight = Mathf.MoveTowards(_vibrationWeight, _isShaping ? 1f : 0f, Time.deltaTime * 10f);

            // Cleared here so the flags reflect only Shape calls made since the previous LateTick.
            _isShaping = false;
            _isExtruding = false;

            // Amplitude is half while shaping without a held piece and full while extruding.
            var factor = Mathf.Lerp(0.5f, 1f, _extrudingWeight);
            vibrationPivot.SetPositionAndRotation(_vibrationStartPosition + factor * vibrationTranslationCurve.Evaluate(_vibrationTime), _vibrationStartRotation * Quaternion.Euler(factor * vibrationRotationCurve.Evaluate(_vibrationTime)));
        }
    }

    public bool HasFood()
    {
        // Uses the throttled list, so the count can be up to 0.5 seconds old.
        _foodOnBoxCount = GetBoxFoods().Count;
        return (_foodOnBoxCount > 0);
    }

    public void CheckPiecesToReturnToTray()
    {
        var sceneFoods = _foodManager.sceneFoods;

        // Acts only when the scene has more than 25 pieces and more than 20 lie outside the box;
        // with 30 pieces and 8 in the box, 22 exceed 20 and one piece is returned.
        if (sceneFoods.Count > 25)
        {
            // Passes false to force a fresh overlap query instead of the throttled list.
            var boxFoods = GetBoxFoods(false);

            if (sceneFoods.Count - boxFoods.Count > 20)
            {
                float pieceToReturnActiveTime = float.MinValue;
                Food pieceToReturn = null;
                // Picks the outside piece with the greatest active time; at most one piece goes to
                // the tray per call.
                for (int i = 0; i < sceneFoods.Count; i++)
                {
                    var food = sceneFoods[i];
                    var activeTime = food.GetActiveTime();
                    if (activeTime > pieceToReturnActiveTime)
                    {
                        if (!boxFoods.Contains(food))
                        {
                            pieceToReturnActiveTime = activeTime;
                            pieceToReturn = food;
                        }
                    }
                }

                if (pieceToReturn != null)
                    _foodManager.PassFoodToTray((SceneFood)pieceToReturn, TrayPlateType.Temporal);
            }
        }
    }

    List<Food> GetBoxFoods(bool limitCalls = true)
    {
        if (limitCalls)
        {
            // Throttled: within 0.5 seconds of the last query the cached list is returned
            // unchanged.
            if ((Time.time - _lastFoodListTime) <= 0.5f) return _foodsInBox;
        }
        _lastFoodListTime = Time.time;

        // Queries with the collider's current bounds flattened to 2D, unlike the Setup-time bounds
        // used in FindFood.
        var foodList = Game.Instance.foodManager.OverlapBoxToFood((Vector2)suctionCollider.bounds.center, (Vector2)suctionCollider.bounds.size);

        if (_foodsInBox.Count > 0)
            _foodsInBox.Clear();

        if (foodList.Count > 0)
        {
            for (int i = 0; i < foodList.Count; i++)
                _foodsInBox.Add(foodList[i]);
        }

        return _foodsInBox;
    }

    void FindFood(FoodInstance foodPreference = null)
    {
        // Don't find food if it's been released, but the smaller food hasn't spawned yet
        if ((Game.time - _releaseFoodTime) < 0.01f) return;

        var foods = GetBoxFoods();
        if (foods.Count > 0)
        {
            Vector3 spawnPosition = suctionPivot.position;
            float optimalDistance = float.MaxValue;
            Food optimalFood = null;
            for (int i = 0; i < foods.Count; i++)
            {
                var food = foods[i];
                // Skips pieces created at or after the last list refresh.
                if (food.creationTime >= _lastFoodListTime) continue;
                if (food.polygonCollider == null) continue;

                // Skip pieces that are still being moved
                if (food.IsLerping() || food.IsLerpingGraphics()) continue;

                var bounds = food.polygonCollider.bounds;

                var center = bounds.center;
                // A centre on or beyond either side or on or below the bottom edge is rejected;
                // the top is not checked.
                if (center.x <= _suctionBounds.min.x || center.x >= _suctionBounds.max.x || center.y <= _suctionBounds.min.y)
                    continue;
                // Distance from the nearest point of the piece's bounds to the suction pivot, so
                // large pieces near the hole rank well.
                var closestPoint = bounds.ClosestPoint(spawnPosition);
                var distance = Vector3.Distance(closestPoint, spawnPosition);

                if (foodPreference != null)
                {
                    if (food.foodInstance.blueprint == foodPreference.blueprint)
                    {
                        if (food.foodInstance == foodPreference) continue;
                        // Same-blueprint pieces get their distance cut a thousandfold so they
                        // nearly always win; the held piece itself is skipped.
                        distance *= 0.001f;
                    }
                }

                if (distance < optimalDistance)
                {
                    optimalDistance = distance;
                    optimalFood = food;
                }
            }

            if (optimalFood != null)
            {
                if (foodPreference != null)
                {
                    // Only switch to the found food if it can be mixed with the held shape
                    if (!CanMixShape(optimalFood.foodInstance, foodPreference))
                    {
                        // The nearest piece may still have another blueprint, skin or fried state,
                        // in which case the held piece is kept.
                        return;
                    }

                    // Release our held shape and delete it
                    ReleaseFood(out var removedFoodInstance, true);
                    if (removedFoodInstance != null)
                        _foodManager.DestroyFoodInstance(removedFoodInstance, true);
                }

                // Detaches the piece from any dragger so the machine takes sole control of it.
                if (optimalFood.HasDragger())
                    optimalFood.dragger.ReleaseFood(false);

                OnFoodShape(optimalFood.foodInstance);
            }
        }
    }

    public void OnCreateSmallShape(float length)
    {
        // A shape shorter than 0.1 queues 0.1 more extrusion, but only while the held piece is not
        // fully extruded.
        if (length < 0.1f && _foodExtrudedLength < _foodMaxLength)
            _foodExtrudedExtra += 0.1f;
    }

    bool CanMixShape(FoodInstance foodInstance, FoodInstance baseFoodInstance)
    {
        if (foodInstance.blueprint != baseFoodInstance.blueprint)
            return false;

        if (foodInstance.hasSkin != baseFoodInstance.hasSkin)
            return false;

        // Compares only whether each piece is fried at all, not how much.
        if ((foodInstance.friedFactor > 0f) != (baseFoodInstance.friedFactor > 0f))
            return false;

        return true;
    }

    void OnFoodShape(FoodInstance foodInstance)
    {
        _foodInstance = foodInstance;

        float foodMaxLength = 0f;
        if (_foodInstance != null)
        {
            var food = foodInstance.foodGameObject;
            if (food != null)
            {
                // Starts the take-over animation, which Tick advances to 0.1.
                _extrudeStartAnimationTime = 0f;
                _extrudeTargetAnimation = 0.1f;

                _foodStartPosition = food.transform.position;
                _foodStartRotation = food.transform.rotation;

                // Calculate maxLength
                var formeFoodBounds = _foodInstance.displayMesh.bounds;

                // Collision between this piece and the machine is ignored until
                // ReleaseSuctionedFood restores it.
                Physics2D.IgnoreCollision(foodInstance.foodGameObject.polygonCollider, collider);
                food.DisableInteractions();
                food.SetMaterialType(FoodManager.MaterialType.ShapeMachine);

                // Get the larger size of the shape
                var maxColliderSize = formeFoodBounds.size;
                // Longest mesh axis wins, ties going to the lower index; bounds size (0.4, 1.2,
                // 0.3) gives axis 1 and up axis (0, 1, 0).
                int axisIndex = 0;

                if (maxColliderSize[axisIndex] < maxColliderSize[1])
                    axisIndex = 1;
                if (maxColliderSize[axisIndex] < maxColliderSize[2])
                    axisIndex = 2;

                // Converts that extent to world units by transforming a point that far along the
                // instance's local x axis.
                foodMaxLength = Vector3.Distance(_foodInstance.transform.TransformPoint(Vector3.right * maxColliderSize[axisIndex]), _foodInstance.transform.position);

                Vector3 upAxis = new Vector3();
                upAxis[axisIndex] = 1;

                var foodUp = food.transform.TransformDirection(upAxis);
                _upAxis = upAxis;

                var inverter = 1f;
                // Keeps whichever end of the long axis currently points upward on top.
                if (foodUp.y < 0f)
                    inverter = -1f;

                // Builds an orientation facing +z with the long axis upright, then corrects it so
                // the long axis lands exactly on up or down as chosen above.
                _foodTargetRotation = Quaternion.LookRotation(Vector3.forward, foodUp) * Quaternion.FromToRotation(upAxis, Vector3.up);
                _foodTargetRotation = Quaternion.FromToRotation(_foodTargetRotation * upAxis, inverter * Vector3.up) * _foodTargetRotation;
            }
        }
        // Reset even when nothing was taken, giving a zero maximum that Tick treats as anim 0.
        _foodExtrudedLength = 0f;

        _foodMaxLength = foodMaxLength;
    }

    public FoodInstance ReleaseSuctionedFood(bool forceRelease = false)
    {
        // Returns null with nothing held or while the shape mesh is shaping, unless forced.
        if (_foodInstance == null || _foodInstance.foodGameObject == null || (!forceRelease && shaperTool.shapeMesh.IsShaping())) return null;

        if (forceRelease)
            _releaseFoodTime = Game.time;

        var slicingTool = Game.Instance.toolManager.ToolTypeToTool(ToolType.Slicer) as SlicingTool;
        var anchorPosition = suctionHole.position;
        // Cut line runs horizontally from 5 units right of the suction hole to 5 units left of it.
        anchorPosition.x -= 5f;

        // Flatten rotation before shortening
        var rotation = _foodInstance.foodGameObject.transform.rotation;
        // Flattening keeps the piece's up direction but turns its forward to +z before shortening;
        // the result gets the original rotation back.
        var flattenedRotation = Quaternion.LookRotation(Vector3.forward, rotation * Vector3.up);
        _foodInstance.foodGameObject.transform.rotation = flattenedRotation;
        var newFoodInstance = slicingTool.ShortenFood(_foodInstance, anchorPosition + new Vector3(10f, 0f, 0f), anchorPosition);
        if (newFoodInstance != null && newFoodInstance.foodGameObject != null)
        {
            newFoodInstance.foodGameObject.transform.rotation = rotation;
        }

        // Cleared before the new piece is handled, so Tick stops posing any food.
        _foodInstance = null;
        shaperTool.UnpressShape();
        _extrudeStartAnimationTime = -1f;
        _foodExtrudedExtra = 0f;

        if (newFoodInstance != null)
        {
            newFoodInstance.foodGameObject.EnableInteractions();
            newFoodInstance.foodGameObject.ResetMaterialType();
            // Reverses the collision ignore set in OnFoodShape.
            Physics2D.IgnoreCollision(newFoodInstance.foodGameObject.polygonCollider, collider, false);

            var transf = newFoodInstance.foodGameObject.transform;
            var rotationToLerpTo = transf.rotation;
            // Flatten rotation before lerping into scene
            var flattenedRotationToLerpTo = Quaternion.LookRotation(Vector3.forward, rotationToLerpTo * Vector3.up);
            transf.rotation = flattenedRotationToLerpTo;

            // Lerp into the scene
            newFoodInstance.foodGameObject.LerpGraphicsIntoScene(transf.position, rotationToLerpTo, transf.localScale);

            _foodManager.SpawnFoodParticlesAt(newFoodInstance, particlesPivot.position, particlesPivot.rotation, EffectType.ShapeMachineShredFood);
        }

        return newFoodInstance;
    }

    public bool HasFood(FoodInstance foodInstance)
    {
        return _foodInstance == foodInstance;
    }

    public float ReleaseFood(out FoodInstance releasedFood, bool forceRelease = false)
    {
        releasedFood = null;
        if (_foodInstance != null)
        {
            // Hands over the piece only when fully extruded or forced.
            if (_foodExtrudedLength >= _foodMaxLength || forceRelease)
            {
                releasedFood = _foodInstance;
                _foodInstance = null;
            }
            else
            {
                // Positive result means the piece is still held; at least 0.01 so it never reads
                // as released.
                return Mathf.Max(0.01f, _foodMaxLength - _foodExtrudedLength);
            }
        }
        return 0f;
    }

    public bool ReleaseFoodAndCheckIfSimilarIsInBox()
    {
        var foodInstanceToCompare = _foodInstance;
        // True when FindFood swapped the held piece for a same-blueprint piece from the box, or
        // took one when nothing was held.
        FindFood(_foodInstance);
        if (foodInstanceToCompare != _foodInstance)
            return true;

        return false;
    }

    public FoodInstance Shape(float strength)
    {
        _lastInteractionTime = Game.time;

        if (_foodInstance == null)
        {
            FindFood();
            if (_foodInstance == null)
            {
                // Prompt must be repeated each tick to keep the rice button blinking.
                shaperTool.controlPanel.riceButton.Prompt();
            }
        }

        // Set even without a held piece, which LateTick turns into smoke and vibration.
        _isShaping = true;
        if (_foodInstance != null)
        {
            _isExtruding = true;
            // Extrusion is clamped to the maximum, so extra strength past full length is lost.
            _foodExtrudedLength += strength;
            if (_foodExtrudedLength > _foodMaxLength)
                _foodExtrudedLength = _foodMaxLength;

            _foodManager.SpawnFoodParticlesAt(_foodInstance, particlesPivot.position, particlesPivot.rotation, EffectType.ShapeMachineShredFood);

            return _foodInstance;
        }

        return _foodInstance;
    }

    public bool RaycastFood(STTouch touch)
    {
        if (_foodInstance != null)
        {
            var ray = touch.ToRay();
            // Touches on the extruder's buttons never count as touching the food.
            if (shaperTool.shapeMachineExtruder.ButtonsIntersectsRay(ray))
            {
                return false;
            }
            return _foodInstance.GetCombinedBounds(false).IntersectRay(ray);
        }
        return false;
    }

    public override void OnTouchStart(STTouch touch)
    {
        base.OnTouchStart(touch);
        _startingGirth = shaperTool.GetShapePropertyInfo(ShapeProperty.Girth).value;
        _startingTwist = shaperTool.GetShapePropertyInfo(ShapeProperty.Twist).value;

        _girth = _startingGirth;
        _twist = _startingTwist;
    }

    public override void OnTouchUpdate(STTouch touch)
    {
        base.OnTouchUpdate(touch);
        // Every touch update drives one shaping step at full strength.
        shaperTool.Shape(1f);

        // Check XZ drag to manipulate deformation
        var displacement = touch.DIPos() - touch.ComputeDIPos(touch.PrevPosition);
        var factor = 0.01f;

        // Each unit of vertical drag changes girth by 0.01 and horizontal drag changes twist;
        // dragging 30 units up adds 0.3 to girth, clamped to 0..1.
        _girth = Mathf.Clamp01(_girth + displacement.y * factor);
        _twist = Mathf.Clamp01(_twist + displacement.x * factor);

        shaperTool.SetShapeProperty(ShapeProperty.Girth, _girth);
        shaperTool.SetShapeProperty(ShapeProperty.Twist, _twist);
    }

    public override void OnTouchEnd(STTouch touch)
    {
        base.OnTouchEnd(touch);

        // Drag changes last only for the touch; both properties return to their values at touch
        // start.
        shaperTool.SetShapeProperty(ShapeProperty.Girth, _startingGirth);
        shaperTool.SetShapeProperty(ShapeProperty.Twist, _startingTwist);
    }

    public void SpawnFood()
    {
    }

    public bool IsShaping()
    {
        return _isShaping;
    }

    public int GetFoodCount()
    {
        // Count of the last list refresh, which may be stale.
        return _foodsInBox.Count;
    }

    public float GetLastInteractionTime()
    {
        return _lastInteractionTime;
    }
}
