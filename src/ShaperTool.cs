/*
 * Runs a shaping-machine station. It routes touches to the station's GUI panels, turns panel
 * actions into extrusion, full-shape pressing or rice spawning, and turns the machine's food into
 * new food objects. Extrusion goes through Shape, which feeds food into shapeMesh each frame;
 * CreateFoodInstance(ShapeMesh) cuts a piece when the button is released or the mesh has stayed
 * fully extruded. Pressing goes through PressShape and CreateFullFoodInstance, which spawns a
 * premade volume mesh once enough press time has built up. Both paths clone foodInstance, the food
 * the machine last returned, and combine any inside filling or rolled inside foods into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShaperTool : Tool
{
	[Header("Shapes")]
	public FoodExtrusionShapeInfoHub shapeInfoHub;
	/// <summary>
	/// Shape infos used only for foods rolled inside an extrusion; looked up by shape type to get
	/// the inner slot shapes, centre offset and girth scale.
	/// </summary>
	public FoodExtrusionShapeInfoHub insideShapesInfoHub;
	/// <summary>
	/// Blueprint and instance of the food the machine last returned from Shape or PressShape;
	/// cleared by ReleaseSuctionedFood and cloned by every piece that gets created.
	/// </summary>
	[NonSerialized] public FoodBlueprint foodBlueprint;
	[NonSerialized] public FoodInstance foodInstance;

	[Header("Shape Properties")]
	public ShapePropertyInfo[] shapeProperties;

	/// <summary>
	/// Set in LateSetup, not Init.
	/// </summary>
	private ShapePropertyInfo _shapeMode;

	[Header("References")]
	public Transform shapeTransform;
	public ShapeCreator shapeCreator;
	public ShapeMesh shapeMesh;
	/// <summary>
	/// Separate mesh used by CreateExtrudedShape to bake inner rolled foods, so the live extrusion
	/// in shapeMesh is left untouched.
	/// </summary>
	public ShapeMesh rollingShapeMesh;
	public ShapeCanvas shapeCanvas;
	public ShapeMachine shapeMachine;
	public ShapeMachineExtruder shapeMachineExtruder;
	public ShapeMachineControlPanel controlPanel;
	public ShapeMachineHose shapeMachineHose;
	public ShapeToolGUI[] shapeToolGUIs;

	[Header("Audio")]
	public ShaperToolAudioController audioController;

	/// <summary>
	/// Shape type stamped on every created piece; changed only by SetSelectedShape.
	/// </summary>
	private FoodExtrusionFoodShapeType _currentShapeType;
	private Shape _currentShape;
	/// <summary>
	/// Premade volume used by CreateFullFoodInstance; it stays null until SetSelectedShape is
	/// called.
	/// </summary>
	private FoodExtrusionShapeInfo _currentVolume;
	private ShapePropertyInfo _girthInfo;
	private ShapePropertyInfo _twistInfo;
	private ShapePropertyInfo _extrusionSpeedInfo;
	/// <summary>
	/// Seconds spent fully extruded while the button is held; once past 0.5 the piece is cut
	/// automatically.
	/// </summary>
	private float _fullyExtrudedTime;
	/// <summary>
	/// Time of the last Shape call that got food; IsShaping treats the machine as shaping for 0.05
	/// s after it.
	/// </summary>
	private float _shapingTime;
	/// <summary>
	/// Press time accumulated over consecutive frames; a value above 0.5 allows a full shape.
	/// Starting at -1 keeps IsShaping false until the first press.
	/// </summary>
	private float _pressedShapeTime = -1f;
	/// <summary>
	/// Frame of the last successful press, used to detect a gap in pressing.
	/// </summary>
	private int _lastPressedShapeFrameCount;

	/// <summary>
	/// Girth multiplier for foods rolled inside an extrusion, relative to the outer piece's scaled
	/// girth.
	/// </summary>
	public static float INSIDE_ROLL_EXTRUDED_FOOD_GIRTH_SCALE = 0.25f;

	/// <summary>
	/// Caches the three property infos read every frame, then initialises every configured
	/// property; a property missing from shapeProperties gives a null cache.
	/// </summary>
	public override void Init ()
	{
		base.Init ();
		_currentShape = shapeCreator.GetShape ();
		_girthInfo = GetShapePropertyInfo (ShapeProperty.Girth);
		_twistInfo = GetShapePropertyInfo (ShapeProperty.Twist);
		_extrusionSpeedInfo = GetShapePropertyInfo (ShapeProperty.ExtrusionSpeed);

		foreach (ShapePropertyInfo shapePropertyInfo in shapeProperties) {
			shapePropertyInfo.Init ();
		}
	}

	public override void LateSetup ()
	{
		base.LateSetup ();
		// Shows the default shape from Init until SetSelectedShape or SetShapePoints replaces it.
		shapeCanvas.SetShape (_currentShape);
		_shapeMode = GetShapePropertyInfo (ShapeProperty.ShapingMode);
		shapeMesh.SetAsVisualShapeMesh ();
	}

	#region Touch Events

	public override void OnTouchStart (STTouch touch)
	{
		base.OnTouchStart (touch);
		// Set by IsInterestedInReceivingTouchFromStation when the touch hit food held in the
		// machine; the touch then drags that food out instead of reaching a panel.
		if (_suctionedFoodWantsTouch) {
            _suctionedFoodWantsTouch = false;
            FoodInstance food = shapeMachine.ReleaseSuctionedFood(false);
            Game.Instance.foodDraggerController.StartFoodDraggingFromElsewhere(food, touch);
        } else {
            // Gives the touch to the first free panel that wants it; the break stops two panels
            // from sharing one touch.
            foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
                if (shapeToolGUI.touch == null && shapeToolGUI.IsInterestedInTouch(touch)) {
                    shapeToolGUI.touch = touch;
                    shapeToolGUI.OnTouchStart(touch);
                    break;
                }
            }
        }
	}

	public override void OnTouchUpdate (STTouch touch)
	{
		base.OnTouchUpdate (touch);
		// Only the panel that took the touch in OnTouchStart receives its updates.
		foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
            if (shapeToolGUI.touch == touch)
            {
                shapeToolGUI.OnTouchUpdate(touch);
            }
        }
	}

	public override void OnTouchEnd (STTouch touch)
	{
		base.OnTouchEnd (touch);
		foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
            if (shapeToolGUI.touch == touch) {
                shapeToolGUI.OnTouchEnd(touch);
                // Frees the panel so it can accept a new touch.
                shapeToolGUI.touch = null;
            }
        }
	}

	#endregion

	#region Station Life Cycle

	public override void Select ()
	{
		base.Select ();
		foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
            shapeToolGUI.OnStationStart();
        }
	}

	public override void Deselect ()
	{
		base.Deselect ();
		foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
            shapeToolGUI.OnStationEnd();
        }
        // Leaving the station flushes any half-made piece, so no extrusion or press carries over
        // to the next visit.
        ReleaseSuctionedFood();
	}

	#endregion

	/// <summary>
	/// Ends the current work before releasing the machine's food. An active extrusion is cut
	/// through the ExtrudeShape release path. Otherwise a press held past 0.5 s still becomes a
	/// full shape. The held food is then dropped, and both food references and the press timer are
	/// cleared.
	/// </summary>
	public void ReleaseSuctionedFood ()
	{
		if (IsShaping ()) {
			PerformAction (ShapeProperty.ExtrudeShape, STTouchState.Release);
		} else {
			UnpressShape ();
		}
		shapeMachine.ReleaseSuctionedFood (true);
		foodBlueprint = null;
		foodInstance = null;
		_pressedShapeTime = 0;
	}

	public void SetSelectedShape (FoodExtrusionShapeInfo shapeInfo)
	{
		// Cuts any extrusion in progress first, so it keeps the old shape type instead of taking
		// the new one.
		CreateFoodInstance (shapeMesh);
		_currentShapeType = shapeInfo.shapeType;
		_currentShape = shapeInfo.GetShape (shapeCreator);
		_currentVolume = shapeInfo;
	}

	public FoodExtrusionShapeInfo GetSelectedShape ()
	{
		return _currentVolume;
	}

	/// <summary>
	/// Like SetSelectedShape, but builds a custom outline from points; _currentShapeType and
	/// _currentVolume are left as they were.
	/// </summary>
	public void SetShapePoints (Vector2[] points, Vector3[] uvs = null)
	{
		CreateFoodInstance (shapeMesh);
		_currentShape = shapeCreator.CreateShape (points, uvs, true);
	}

	public void UnpressShape ()
	{
		// Below the 0.5 s threshold the press is dropped without resetting the timer.
		if (CanCreateFullFoodInstance ()) {
			CreateFullFoodInstance ();
			_pressedShapeTime = 0f;
		}
	}

	public bool CanCreateFullFoodInstance ()
	{
		return _pressedShapeTime > 0.5f;
	}

	/// <summary>
	/// Bakes a standalone extruded mesh on rollingShapeMesh by shaping at length 0 with girth and
	/// again at length with endGirth; a negative endGirth means a constant girth. foodInstance is
	/// switched to food for the bake. It is restored afterwards only when food is not its own root,
	/// so a root food stays as the current instance.
	/// </summary>
	public Mesh CreateExtrudedShape (FoodBlueprint foodBlueprint, FoodInstance food, Shape shape, float length, Matrix4x4 repivot, float girth = 0.5f, float twist = 0f, float endGirth = -1f, bool forceNotHollow = false, bool forceNotRotateMesh = false, bool createSides = true)
	{
		if (endGirth < 0) {
			endGirth = girth;
		}
		FoodInstance lastFoodInstance = foodInstance;
		bool hasRootInside = food != null && food.rootFoodInstance != food;
        foodInstance = food;
		foodInstance.lastInteractionTime = Game.time;

		rollingShapeMesh.createSides = createSides;
		rollingShapeMesh.SetMaxLength (length, true);
		rollingShapeMesh.Shape (shape, foodBlueprint, food, 0f, girth, twist, forceNotHollow);
		// The second pass ignores forceNotHollow, so only the start cap can be forced solid.
		rollingShapeMesh.Shape (shape, foodBlueprint, food, length, endGirth, twist, false);
		rollingShapeMesh.SetCustomRepivotTRS (repivot);
		// The hull mesh is not used here; only the display mesh is returned.
		Mesh bakedMesh = rollingShapeMesh.GetBakedMesh (out Mesh finalHullMesh, false, false, forceNotRotateMesh);
		// Put back to the default so a createSides of false does not leak into later bakes.
		rollingShapeMesh.createSides = true;

		if (hasRootInside) {
			foodInstance = lastFoodInstance;
		}
        
		return bakedMesh;
	}

	public bool PressShape (float shapingStrengthFactor = 1)
	{
		// Per-frame strength: at 60 fps with factor 2, 0.0167 × 0.5 × 2 ≈ 0.0167 of the machine's
		// food per frame.
		float strengthFactor = Time.deltaTime * 0.5f * shapingStrengthFactor;
		FoodInstance comingFoodInstance = shapeMachine.Shape (strengthFactor);
		if (comingFoodInstance != null) {
			foodBlueprint = comingFoodInstance.blueprint;
			foodInstance = comingFoodInstance;
			foodInstance.lastInteractionTime = Game.time;
			// A gap of more than one frame restarts the count at 0, so only an unbroken hold adds
			// up; at factor 2 the 0.5 threshold is reached after about 0.25 s.
			if (Time.frameCount - _lastPressedShapeFrameCount > 1) {
				_pressedShapeTime = 0f;
			} else {
				_pressedShapeTime += Time.deltaTime * shapingStrengthFactor;
			}
			_lastPressedShapeFrameCount = Time.frameCount;
		}
		return comingFoodInstance != null;
	}

	public bool HasFullyExtruded ()
	{
		return shapeMachine.IsShaping () && shapeMesh.IsFullyExtruded ();
	}

	/// <summary>
	/// One frame of extrusion. It draws food from the machine, grows shapeMesh with the current
	/// shape, girth and twist, and handles a full mesh. Returns false when the machine gave no
	/// food, and nothing else changes then.
	/// </summary>
	public bool Shape (float strengthFactor = 1)
	{
		float deltaStrength = Time.deltaTime * 0.5f * strengthFactor;
		FoodInstance comingFoodInstance = shapeMachine.Shape (deltaStrength);
		if (comingFoodInstance != null) {
			// The length limit is taken from the machine's food only when a new extrusion starts;
			// a non-positive value keeps the previous limit.
			if (!shapeMesh.IsShaping ()) {
				float maxLength = shapeMachine.GetFoodMaxLength ();
				if (maxLength > 0 ) {
					shapeMesh.SetMaxLength (maxLength);
				}
			}
			foodBlueprint = comingFoodInstance.blueprint;
			foodInstance = comingFoodInstance;
			foodInstance.lastInteractionTime = Game.time;
			_shapingTime = Time.time;
			shapeMesh.Shape (_currentShape, foodBlueprint, comingFoodInstance, deltaStrength, _girthInfo.finalValue, _twistInfo.finalValue);
			if (shapeMesh.IsFullyExtruded ()) {
				// When the machine has more similar food, the limit grows by another food length
				// and extrusion continues without a cut.
				if (shapeMesh.CanExtrudeMore () && shapeMachine.ReleaseFoodAndCheckIfSimilarIsInBox ()) {
					shapeMesh.SetMaxLength (shapeMesh.GetMaxLength () + shapeMachine.GetFoodMaxLength (), false);
				}
				_fullyExtrudedTime += Time.deltaTime;
				if (_fullyExtrudedTime > 0.5f) {
					CreateFoodInstance (shapeMesh);
					_fullyExtrudedTime = 0f;
				}
			}
		}
		return comingFoodInstance != null;
	}

	/// <summary>
	/// Passes through to shapeMesh.
	/// </summary>
	public bool HasValidShape ()
	{
		return shapeMesh.HasValidShape ();
	}

	public bool IsShaping ()
	{
		// True within 0.05 s of the last Shape call that got food, or while a press has
		// accumulated time.
		return (Game.time - _shapingTime <= 0.05f) || _pressedShapeTime > 0f;
	}

    public bool IsShapingFullShape ()
    {
		// Same test as IsShaping.
		return (Game.time - _shapingTime <= 0.05f) || _pressedShapeTime > 0f;
    }

    public override bool IsInterestedInReceivingTouchFromStation (STTouch touch)
    {
        // Cleared on every query, so a stale flag from an earlier touch cannot turn a later touch
        // into a drag.
        _suctionedFoodWantsTouch = false;
        foreach (ShapeToolGUI shapeToolGUI in shapeToolGUIs) {
            if (shapeToolGUI.touch == null && shapeToolGUI.IsInterestedInTouch(touch)) {
                return true;
            }
        }
        // Checked only when no free panel wants the touch, so panels take priority over dragging
        // food out of the machine.
        if (shapeMachine.RaycastFood (touch)) {
        	_suctionedFoodWantsTouch = true;
            return true;
        }
        return false;
    }

    public void CutShape ()
	{
		// Resetting the timer after the cut stops the next piece from being cut at once.
		CreateFoodInstance (shapeMesh);
		_fullyExtrudedTime = 0f;
	}

	/// <summary>
	/// Stores the raw value and the curve-mapped finalValue that Shape reads for girth and twist;
	/// unknown properties are ignored.
	/// </summary>
	public void SetShapeProperty(ShapeProperty shapeProperty, float value) {
		ShapePropertyInfo shapePropertyInfo = GetShapePropertyInfo(shapeProperty);
		if (shapePropertyInfo != null) {
			shapePropertyInfo.value = value;
			shapePropertyInfo.finalValue = shapePropertyInfo.valueMappingCurve.Evaluate(value);
		}
	}

	public void PerformAction (ShapeProperty shapeProperty, STTouchState touchState)
	{
		// Full-shape button: Press resets the flags, Hold presses, and Release sets
		// _keepPressingFullShape if nothing was produced yet. SelectedTick then finishes the shape
		// on its own at double speed.
		if (shapeProperty == ShapeProperty.SpawnFullShape) {
			// Ignored while an extrusion is in progress, so the two modes never feed from the
			// machine at once.
			if (shapeMesh.IsShaping ())
				return;
			switch (touchState) {
			case STTouchState.Press:
				_generatedFullShapeFromAction = false;
				_keepPressingFullShape = false;
				audioController.ExtrudingStart ();
				break;
			case STTouchState.Hold:
				PressShapeAction ();
				break;
			case STTouchState.Release:
				if (!_generatedFullShapeFromAction) {
					_keepPressingFullShape = true;
				}
				audioController.ExtrudingEnd ();
				break;
			}
		} else if (shapeProperty == ShapeProperty.ExtrudeShape) {
			// Extruding stops any automatic full-shape pressing left from the other button.
			_keepPressingFullShape = false;
			if (touchState == STTouchState.Press) {
				audioController.ExtrudingStart ();
			}
			if (touchState == STTouchState.Release) {
				CutShape ();
				audioController.ExtrudingEnd ();
			} else {
                // Press and Hold both extrude, at a speed mapped through the extrusion-speed
                // curve.
                bool shaped = Shape(_extrusionSpeedInfo.valueMappingCurve.Evaluate(_extrusionSpeedInfo.value));
                audioController.ExtrudingUpdate(shaped);    
            }
        } else if (shapeProperty == ShapeProperty.SpawnRice) {
			switch (touchState) {
			case STTouchState.Press:
				_generatedRiceFromButton = false;
				_keepPressingRiceSpawn = false;
				audioController.RiceButtonTouchStart ();
				break;
			case STTouchState.Hold:
				PressRice ();
				audioController.RiceButtonTouchUpdate ();
				break;
			case STTouchState.Release:
				if (!_generatedRiceFromButton) {
					_keepPressingRiceSpawn = true;
				}
				audioController.RiceButtonTouchEnd ();
				break;
			}
		} else {
			ShapePropertyInfo shapePropertyInfo = GetShapePropertyInfo(shapeProperty);
			if (shapePropertyInfo != null) {
				// Any other property acts as a toggle: 0 becomes 1 and any other value becomes 0.
				// finalValue is not updated here.
				shapePropertyInfo.value = shapePropertyInfo.value == 0 ? 1 : 0;
            }
		}
	}

	/// <summary>
	/// Sound only for levers whose value is set elsewhere; properties other than Girth and Twist
	/// are ignored.
	/// </summary>
	public void ShapePanelTouchFromUnperformingAction (ShapeProperty shapeProperty, STTouchState touchState)
	{
		if (shapeProperty == ShapeProperty.Girth) {
			switch (touchState) {
			case STTouchState.Press:
				audioController.GirthLeverTouchStart ();
				break;
			case STTouchState.Hold:
				audioController.GirthLeverTouchUpdate ();
				break;
			case STTouchState.Release:
				audioController.GirthLeverTouchEnd ();
				break;
			}
		} else if (shapeProperty == ShapeProperty.Twist) {
			switch (touchState) {
			case STTouchState.Press:
				audioController.TwistTouchStart ();
				break;
			case STTouchState.Hold:
				audioController.TwistTouchUpdate ();
				break;
			case STTouchState.Release:
				audioController.TwistTouchEnd ();
				break;
			}
		}
	}

	/// <summary>
	/// Linear search returning the first match; callers must handle null for a property absent from
	/// shapeProperties.
	/// </summary>
	public ShapePropertyInfo GetShapePropertyInfo(ShapeProperty shapeProperty) {
		foreach (ShapePropertyInfo shapePropertyInfo in shapeProperties) {
			if (shapePropertyInfo.shapeProperty == shapeProperty) {
				return shapePropertyInfo;
			}
		}
		return null;
    }

    #region Private Methods

	private void PressRice ()
	{
		// A failed button press ends automatic rice pressing.
		if (!shapeMachineHose.PressButton ()) {
			_keepPressingRiceSpawn = false;
		}
		if (shapeMachineHose.CanCreateFood ()) {
			SpawnFoodThroughHose (shapeMachineHose.foodToSpawnBlueprint.foodBlueprint);
		}
	}

	/// <summary>
	/// Spawns one hose food. The machine and hose react even during a station transition, but the
	/// food itself is created only when no transition is running. Marking the rice as generated
	/// keeps the next button release from starting automatic pressing.
	/// </summary>
	public void SpawnFoodThroughHose (FoodBlueprint foodBlueprint)
	{
        _generatedRiceFromButton = true;
        _keepPressingRiceSpawn = false;
        shapeMachine.SpawnFood ();
		shapeMachineHose.ReactToSpawnFood ();
		if (Game.Instance.stationManager.IsTransitioning ()) {
			return;
		}
		Food food = _foodManager.CreateFood (foodBlueprint);
		Transform foodPivot = shapeMachineHose.hoseEnd.foodPivot;
		Vector3 insertRefPosition = foodPivot.position;
		Vector3 insertTargetPosition = _foodManager.GetSpawnPosition(food, insertRefPosition, clampPosition: true);
		// Keeps the hose's x, so the food falls straight below the hose end whatever x the spawn
		// search picked.
		insertTargetPosition.x = insertRefPosition.x;
		_foodManager.SpawnFoodParticlesAt (food.foodInstance, shapeMachineHose.hoseEnd.holePivot.position, foodPivot.rotation, EffectType.ShapeMachineSpawnFood);
		// Random tilt of 130–180 degrees, either way round the z axis.
		food.transform.SetPositionAndRotation (insertTargetPosition, Quaternion.AngleAxis (UnityEngine.Random.Range(130f, 180f) * Utils.RandomSign (), Vector3.forward));
		food.LerpGraphicsIntoScene (insertRefPosition, foodPivot.rotation, foodPivot.localScale, Game.Instance.animationCurveHub.shapeMachine.hoseSpawnRiceCurve);
		food.AnimateGraphicsScaleLerpWith2Axises ();
		// Small downward impulse so the food leaves the hose end.
		food.foodRigidbody.AddForce (Vector2.down * 0.3f, ForceMode2D.Impulse);
		audioController.SpitRice ();
	}

	/// <summary>
	/// One press step. Losing the machine's food ends automatic pressing. Reaching the 0.5 s
	/// threshold marks the full shape as generated and spawns it, which also stops automatic
	/// pressing.
	/// </summary>
	private void PressShapeAction (float strengthFactor = 1)
	{
		if (!PressShape (strengthFactor)) {
			_keepPressingFullShape = false;
			audioController.ExtrudingUpdate (false);
		} else {
			audioController.ExtrudingUpdate (true);
		}
		if (CanCreateFullFoodInstance ()) {
			_generatedFullShapeFromAction = true;
			_keepPressingFullShape = false;
			CreateFullFoodInstance ();
		}
	}

	#endregion

	#region Tick

	public override void SelectedTick ()
	{
		base.SelectedTick ();
		// Redraws the current outline every tick the station is selected.
		_currentShape.Draw (shapeTransform);

		if (_keepPressingFullShape) {
			// Double strength, so an automatic press finishes faster than a held button.
			PressShapeAction (2);
		}
		if (_keepPressingRiceSpawn) {
			PressRice ();
		}
	}

	#endregion

	/// <summary>
	/// Marking the rice as generated keeps a following Release from restarting automatic spawning.
	/// </summary>
	public void CancelRiceSpawn ()
	{
		_generatedRiceFromButton = true;
		_keepPressingRiceSpawn = false;
	}

	/// <summary>
	/// Spawns the premade full shape from _currentVolume for the held food, adds scaled copies of
	/// any inside filling and inside content, launches it from spawnFullFoodPivot, and pushes
	/// nearby foods away. Needs SetSelectedShape to have run so _currentVolume is set.
	/// </summary>
	public void CreateFullFoodInstance ()
	{
        if (foodInstance == null) {
            return;
        }
		_pressedShapeTime = 0;
		// Uses the raw slider values: twist 0.5 gives 45 degrees about y, and girth 0.5 gives a
		// uniform scale of 0.9.
		Quaternion twist = Quaternion.AngleAxis (Mathf.Lerp (0f, 90f, _twistInfo.value), Vector3.up);
		float girth = Mathf.Lerp (0.8f, 1f, _girthInfo.value);

		Mesh mesh = _currentVolume.GetInstanceMeshWithRetargetedUVs (foodBlueprint.HorizontalInsideOffsetSize, foodBlueprint.HorizontalInsideOffset, twist, Vector3.one * girth);
		Transform foodPivot = shapeMachine.spawnFullFoodPivot;
		Vector3 pos = foodPivot.position;
		// Starts 0.2 units along the pivot's forward axis.
		Vector3 miliPos = pos + foodPivot.forward * 0.2f;
		Quaternion rot = Quaternion.identity;
		
		FoodInstance instance = CreateFoodInstance (out FoodInstance releasedFoodInstance, mesh, miliPos, rot, simpleColliderGeneration: false);
		instance.hasSkin = foodBlueprint.FullShapeHasSkin;
		
		FoodInstance insideFoodInstance = foodInstance.GetInsideFillingFoodInstance();
		if (insideFoodInstance != null) {
			instance.FetchTRS();
			instance.fillSliceHoles = false;
			
			// Shrunk to 99% so the filling sits just inside the outer surface.
			Vector3 renderedInsideMeshScale = Vector3.Scale(_currentVolume.fullShapeInsideFillingMeshScaleFactor, new Vector3(0.99f, 0.99f, 0.99f)) * girth;
			Mesh renderedInsideMesh = _currentVolume.GetInstanceMeshWithRetargetedUVs(insideFoodInstance.blueprint.HorizontalInsideOffsetSize, insideFoodInstance.blueprint.HorizontalInsideOffset, twist, renderedInsideMeshScale);
			FoodInstance renderedFoodInstance = _foodManager.CreateFoodInstance(insideFoodInstance);
			renderedFoodInstance.scaleFactor = girth;
			renderedFoodInstance.offsetSliceHoles = true;
			renderedFoodInstance.UpdateTRS(instance.transform);
			renderedFoodInstance.UpdateDisplayMesh(renderedInsideMesh);
			_foodManager.CombineFoodInstances(instance, renderedFoodInstance);

			var extrudeInside = foodInstance.GetConsecutiveInsideFoodInstance();
			if (extrudeInside != null) {
				// Inside content is shrunk to 80%, well within the filling.
				var extrudedInsideMeshScale = Vector3.Scale(_currentVolume.fullShapeInsideContentMeshScaleFactor, new Vector3(0.8f, 0.8f, 0.8f)) * girth;
				var extrudedInsideMesh = _currentVolume.GetInstanceMeshWithRetargetedUVs(extrudeInside.blueprint.HorizontalInsideOffsetSize, extrudeInside.blueprint.HorizontalInsideOffset, twist, extrudedInsideMeshScale);
				var extrudedInsideFoodInstance = _foodManager.CreateFoodInstance(extrudeInside);
				extrudedInsideFoodInstance.UpdateTRS(instance.transform);
				extrudedInsideFoodInstance.UpdateDisplayMesh(extrudedInsideMesh);
				extrudedInsideFoodInstance.scaleFactor = girth;
				_foodManager.CombineFoodInstances(instance, extrudedInsideFoodInstance);
			}
		}
		
		Food food = instance.foodGameObject;
		Vector3 targetPos = _foodManager.GetSpawnPosition (food, miliPos);
		// Only the depth is taken from the spawn search; x and y stay at the pivot offset.
		miliPos.z = targetPos.z;
		food.transform.position = miliPos;
		// Graphics start small: x 0.4, y 0.25 and z 0.25 of the current local scale, before girth
		// is applied.
		Vector3 startScale = food.transform.localScale * 0.5f;
		startScale.z *= 0.5f;
		startScale.y *= 0.5f;
		startScale.x *= 0.8f;
		
		food.transform.localScale *= girth;
		instance.scaleFactor = girth;

		Quaternion targetRot = foodPivot.rotation * Quaternion.Euler (0, 90, 0);
		// The lerp starts behind the pivot by a quarter of the mesh's x extent.
		pos -= foodPivot.forward * (food.foodInstance.displayMesh.bounds.extents.x * 0.25f);
		_foodManager.SpawnFoodParticlesAt (food.foodInstance, shapeMesh.transform.position, shapeMesh.transform.rotation,
			EffectType.ShapeMachineSpawnFood);
		food.LerpGraphicsIntoScene (pos, targetRot, startScale, Game.Instance.animationCurveHub.food.lerpToSceneFromFoodShaperTRSCurve);
		Vector2 extrusionVelocity = foodPivot.forward * 0.02f;
		// Forward impulse of 0.02 with the vertical part raised by 5%.
		extrusionVelocity.y *= 1.05f;
		food.foodRigidbody.AddForce (extrusionVelocity, ForceMode2D.Impulse);
		food.foodRigidbody.angularVelocity += UnityEngine.Random.Range (15f, 30f);
		
		// Box from 2.5 below pos to 4.5 along forward and 0.5 up, given as centre and absolute
		// size.
		Vector2 overlapPosA = pos;
		overlapPosA.y -= 2.5f;
		Vector2 overlapPosB = pos + foodPivot.forward * 4.5f;
		overlapPosB.y += 0.5f;
		List<Food> foodsInBox = _foodManager.OverlapBoxToFood((overlapPosA + overlapPosB) * 0.5f, (overlapPosB - overlapPosA).MemberWiseAbs());
		foreach (Food heatedFood in foodsInBox) {
			if (heatedFood == food)
				continue;
			// Each other food in the box gets a 0.01 impulse at pos, along the unit direction from
			// the new food's centre of mass back towards pos.
			Vector2 dir = food.foodRigidbody.centerOfMass;
			dir.x -= pos.x;
			dir.y -= pos.y;
			float mag = dir.magnitude;
			dir.x /= mag;
			dir.y /= mag;
			heatedFood.foodRigidbody.AddForceAtPosition (-dir * 0.01f, pos, ForceMode2D.Impulse);
		}
		
		// The machine's released food is destroyed only after the new piece exists.
		if (releasedFoodInstance != null) {
            _foodManager.DestroyFoodInstance(releasedFoodInstance, true);
        }
		audioController.SpitShape ();
	}

	/// <summary>
	/// Clones foodInstance into a new food with the given mesh and pose. It first releases the
	/// machine's food and applies any returned extra length as the new limit. The released food is
	/// returned so the caller can destroy it after its own setup.
	/// </summary>
	private FoodInstance CreateFoodInstance (out FoodInstance releasedFood, Mesh mesh, Vector3 pos, Quaternion rot, Mesh hullMesh = null, Vector3 meshScale = default, Quaternion meshRotation = default, bool generateCollider = true, bool simpleColliderGeneration = true)
	{
		releasedFood = null;
		float extraLength = shapeMachine.ReleaseFood (out releasedFood);
		if (extraLength > 0) {
			shapeMesh.SetMaxLength (extraLength);
		}
        // A default scale of (0,0,0) is read as unscaled.
        if (meshScale.sqrMagnitude == 0) {
            meshScale = Vector3.one;
        }
		if (foodInstance.shapeType != FoodExtrusionFoodShapeType.None) {
			Tracking.TrackedShapingMachine [Tracking.ShapingType.Maki] += 1;
		}
		FoodInstance newFoodInstance = _foodManager.CreateFoodInstance(foodInstance);
		newFoodInstance.rollShape = RollingTool.RollShape.None;
		newFoodInstance.shapeType = _currentShapeType;
		// Skin is kept only if the source had skin and the blueprint allows skin on extruded
		// shapes.
		newFoodInstance.hasSkin = foodInstance.hasSkin && foodInstance.blueprint.ExtrudedShapeHasSkin;
		newFoodInstance.fillSliceHoles = true;
		newFoodInstance.UpdateDisplayMesh(mesh);
		if (hullMesh == null)
			hullMesh = mesh;
		// The collider comes from the hull mesh, or from the display mesh if no hull is given. The
		// default simple generation uses bounds only.
		newFoodInstance.UpdateHullPaths (_foodManager.GenerateColliderHullPaths(hullMesh, meshScale, meshRotation, onlyBoundsCollider: simpleColliderGeneration));
		Food food = _foodManager.CreateFood (newFoodInstance);
		newFoodInstance.transform.SetPositionAndRotation (pos, rot);
		return newFoodInstance;
	}

	/// <summary>
	/// Cuts the current extrusion in shapeMesh into a food piece. It bakes the mesh and places the
	/// piece beside the shape. For root foods it also adds the inside filling and each food rolled
	/// inside as combined instances, then spawns the piece and resets the press timer.
	/// </summary>
	public void CreateFoodInstance (ShapeMesh shapeMesh)
	{
        // Nothing to cut without a held food that has a root.
        if (foodInstance == null || foodInstance.rootFoodInstance == null) {
            return;
        }

        // An invalid shape is repaired only while still shaping; otherwise the call does nothing.
        if (!shapeMesh.HasValidShape()) {
            if (!shapeMesh.IsShaping()) {
                return;
            }
            shapeMesh.CorrectShape();
        }
        // Girth and length are read before baking and are reused to size the inner rolled foods.
        float girth = shapeMesh.GetGirth();
		float length = shapeMesh.GetLength();

		shapeMachine.OnCreateSmallShape (length);

		Mesh mesh, hullMesh = null;
		mesh = shapeMesh.GetBakedMesh (out hullMesh);
		Matrix4x4 repivotTRS = shapeMesh.GetLastRepivotTRS ();
		var rotateMesh = shapeMesh.GetRotateMesh ();

		foodInstance.lastInteractionTime = Game.time;
		FoodInstance releasedFood;
		FoodInstance instance;
		instance = CreateFoodInstance (out releasedFood, mesh, shapeMesh.transform.position, shapeMesh.transform.rotation, hullMesh);
		Food food = instance.foodGameObject;
		instance.shapeType = _currentShapeType;
		
		// Calculating new position
		Bounds meshBounds = mesh.bounds;
		// Offset by the half-extents in x and y only, so the insert point is beside the mesh
		// instead of centred on it.
		Vector3 offsetCenter = meshBounds.extents;
		offsetCenter.z = 0f;
		Vector3 refShapePosition = shapeMesh.transform.position;
		Vector3 forward = shapeMesh.transform.forward;
		Vector3 insertRefPosition = refShapePosition + forward * 0.5f + offsetCenter;
		Vector3 insertTargetPosition = _foodManager.GetSpawnPosition(food, insertRefPosition, spawnOnFoodTrans: shapeMachine.spawnFoodPivot);
		var spawnPivotRotation = shapeMesh.transform.rotation;
		// Rotated meshes get an extra 90 degrees about y here and a 45-degree turn about world z
		// below.
		if (rotateMesh) {
			spawnPivotRotation *= Quaternion.Euler (0, 90, 0);
		}
		// Placed 1.1 half-extents along forward and 0.05 up, just clear of the shape.
		var foodPos = refShapePosition + forward * (offsetCenter.x * 1.1f);
		foodPos.y += 0.05f;
		instance.transform.SetPositionAndRotation(foodPos, spawnPivotRotation);
		
		if (rotateMesh) {
			instance.transform.RotateAround (refShapePosition, Vector3.forward, 45);
		}
        
        // When the piece is not rotated, the inner baked meshes are passed forceNotRotateMesh as
        // true.
        bool doNotCreatePolyon = !rotateMesh;
        
        // Inner foods are added only when the held food is its own root.
        if (foodInstance.rootFoodInstance == foodInstance) {
	        instance.FetchTRS();
	        
	        var insideFillingFoodInstance = foodInstance.GetInsideFillingFoodInstance();
	        var extendingAxis = shapeMesh.GetExtendAxis();
	        if (insideFillingFoodInstance != null) {
		        Shape fillingShape = _currentShape;
		        // Shrinks the filling to 99% on the two cross axes and keeps the extending axis at
		        // full length: axis 0 keeps x.
		        Vector3 renderedInsideFillingMeshScale = extendingAxis == 0 ? new Vector3(1f, 0.99f, 0.99f) : new Vector3(0.99f, 0.99f, 1f);
		        FoodInstance renderedFoodInstance =
			        _foodManager.CreateFoodInstance(insideFillingFoodInstance);
		        renderedFoodInstance.rootFoodInstance = renderedFoodInstance;
		        // The filling is drawn with the hull mesh, placed through the outer piece's
		        // matrices.
		        renderedFoodInstance.UpdateDisplayMesh(hullMesh);
		        renderedFoodInstance.localToWorldMatrix = instance.localToWorldMatrix * Matrix4x4.Scale(renderedInsideFillingMeshScale);
		        renderedFoodInstance.worldToLocalMatrix = renderedFoodInstance.localToWorldMatrix.inverse;
		        renderedFoodInstance.objectToRootLocalMatrix =
			        instance.worldToLocalMatrix * renderedFoodInstance.localToWorldMatrix;
		        renderedFoodInstance.offsetSliceHoles = true;
		        renderedFoodInstance.fillSliceHoles = true;
		        _foodManager.CombineFoodInstances(instance, renderedFoodInstance);
		        if (!rotateMesh) {
			        // Unrotated pieces take their collider from the filling mesh.
			        instance.UpdateHullPaths (_foodManager.GenerateColliderHullPaths(renderedFoodInstance.displayMesh, Vector3.one, Quaternion.identity, -1f, false, false));
		        }
		        instance.fillSliceHoles = false;
	        }
            
	        int extrudedRollSlots = foodInstance.GetRollInsideExtrudedFoodCount ();
	        FoodExtrusionFoodShapeType insideRollFoodShape = foodInstance.GetRollInsideShape ();
	        if (extrudedRollSlots > 0) {
		        FoodExtrusionShapeInfo instanceVolume = insideShapesInfoHub.GetShape (instance.shapeType);
		        FoodExtrusionShapeInfo insideVolume = insideShapesInfoHub.GetShape (insideRollFoodShape);
		        Bounds extrudingFoodMeshBounds = instance.displayMesh.bounds;
		        // Shifts the inner foods in z to the mesh bounds' centre on the extending axis,
		        // plus the volume's own centre offset.
		        Vector3 extentsOffset = new Vector3(0, 0, extrudingFoodMeshBounds.center[extendingAxis]);
		        repivotTRS *= Matrix4x4.Translate (instanceVolume.centerOffset + extentsOffset);
			    girth *= instanceVolume.girthScale;
			    // Slightly longer than the outer piece.
			    length += 0.001f;
		        // Counts only the attachments that are rolled inside foods, so the slots are
		        // numbered 0 to extrudedRollSlots - 1 without gaps.
		        int slotId = 0;
		        for (int slotIndex = 0; slotIndex < foodInstance.foodAttachments.Count; slotIndex++) {
			        FoodInstance extrudedInsideRoll = foodInstance.foodAttachments [slotIndex].connectedPoint.ownerInstance;
			        if (extrudedInsideRoll.IsRollInsideExtrudedFood ()) {
				        Shape extrudedShape = insideVolume.GetInsideShape (shapeCreator, extrudedRollSlots, slotId);
				        // Each inner food's girth is girth × girthScale × 0.25; for example 0.5 ×
				        // 1 × 0.25 = 0.125.
				        Mesh extrudedFoodMesh = CreateExtrudedShape (extrudedInsideRoll.blueprint, 
					        extrudedInsideRoll, extrudedShape, length, 
					        repivotTRS, girth * INSIDE_ROLL_EXTRUDED_FOOD_GIRTH_SCALE, 
					        forceNotHollow: false, forceNotRotateMesh: doNotCreatePolyon);
				        FoodInstance extrudedFoodInstance = _foodManager.CreateFoodInstance(extrudedInsideRoll);
				        extrudedFoodInstance.rootFoodInstance = extrudedFoodInstance;
				        extrudedFoodInstance.UpdateDisplayMesh(extrudedFoodMesh);
				        extrudedFoodInstance.localToWorldMatrix = instance.localToWorldMatrix;
				        extrudedFoodInstance.worldToLocalMatrix = extrudedFoodInstance.localToWorldMatrix.inverse;
				        // Shares the outer piece's world matrix, so its offset relative to the
				        // root is identity.
				        extrudedFoodInstance.objectToRootLocalMatrix = Matrix4x4.identity;
				        extrudedFoodInstance.fillSliceHoles = true;
				        extrudedFoodInstance.offsetSliceHoles = false;
				        _foodManager.CombineFoodInstances(instance, extrudedFoodInstance);
				        slotId++;
			        }
		        }
	        }
        }
        _foodManager.SpawnFoodParticlesAt (food.foodInstance, shapeMesh.transform.position, shapeMesh.transform.rotation, EffectType.ShapeMachineSpawnFood);
		food.LerpIntoScene (insertTargetPosition, Quaternion.identity, Vector3.one, Game.Instance.animationCurveHub.food.lerpToSceneFromFoodShaperTRSCurve);
		food.foodRigidbody.AddForce ((food.transform.position - shapeMesh.transform.position).normalized * 0f, ForceMode2D.Impulse);
		// Resetting stops a press that is still running from reaching the full-shape threshold
		// right after a cut.
		_pressedShapeTime = 0;
		
		// Destroyed only after the new piece is fully built.
		if (releasedFood != null) {
			_foodManager.DestroyFoodInstance (releasedFood, true);
		}
		audioController.SpitShape ();
	}

	public ShapePropertyInfo GetGirthInfo ()
	{
		return _girthInfo;
	}

	public ShapePropertyInfo GetTwistInfo ()
	{
		return _twistInfo;
	}

	#region Private state

	/// <summary>
	/// Set when a full-shape Release comes before a shape was produced; SelectedTick keeps pressing
	/// until a shape is made or the machine has no food.
	/// </summary>
	private bool _keepPressingFullShape;
	/// <summary>
	/// True once a full shape came from the current button press.
	/// </summary>
	private bool _generatedFullShapeFromAction;
	/// <summary>
	/// Rice version of _keepPressingFullShape; cleared by a failed hose press or a spawn.
	/// </summary>
	private bool _keepPressingRiceSpawn;
	private bool _generatedRiceFromButton;
	/// <summary>
	/// Set by IsInterestedInReceivingTouchFromStation and read by OnTouchStart.
	/// </summary>
	private bool _suctionedFoodWantsTouch;

	#endregion
}
