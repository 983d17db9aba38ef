/*
 * Drives a food item's on-tray representation: it copies the FoodInstance's mesh and material,
 * then each LateUpdate builds its local scale from originalScale plus a tray-versus-scene
 * transition offset, scaled by the plate's animated factor, and either plays the jump-to-plate
 * scale curve or applies the plate's food-count scaling. It can then fly the item toward a
 * SceneFood or plating food, after which it asks the food manager to destroy it. SetFoodInstance
 * must run first, because it caches the tray manager and curve set that later calls use. Initial
 * rotation and scale are fetched lazily on first use. Every animation timer uses a negative value
 * to mean "not running".
 */
using UnityEngine;

public class TrayFood : MonoBehaviour {
	[HeaderAttribute("References")]
	[System.NonSerialized]
	public FoodInstance foodInstance;
	private TrayManager _trayManager;
	private AnimationCurveHub.Tray _trayCurves;

	[HeaderAttribute("Rendering")]
	public MeshFilter meshFilter;
	public MeshRenderer meshRenderer;

	[HeaderAttribute("Interaction")]
	[System.NonSerialized]
	public FoodDragger dragger;
	[System.NonSerialized]
	public float rescaleFactor;
	[System.NonSerialized]
	public Vector3 originalScale;
	[System.NonSerialized]
	public Quaternion lerpedRotation;
	public TrayPlate trayPlate;
	public TrayPlate lastTrayPlate;
	[System.NonSerialized]
	public float trayPlateStartTime;

	private int _plateLevel;

	private bool _hasFetchedInitialValues;
	
	[System.NonSerialized]
	public StationType originalStation;
	[System.NonSerialized]
	public Quaternion originalRotation = Quaternion.identity;
	[System.NonSerialized]
	public Vector3 originalStationPosition;
	[System.NonSerialized]
	public Quaternion originalStationRotation;
	[System.NonSerialized]
	public Vector3 originalStationScale;
	[System.NonSerialized]
	public float lerpFromStationScaleAnimationTime = -1;
	float _lerpFromStationScaleAnimationDuration = 0f;
	[System.NonSerialized]
	public float lerpFromStationAnimationTime = -1f;
	[System.NonSerialized]
	public float lerpFromStationBounceAnimationTime = -1f;
	[System.NonSerialized]
	public float lerpFromStationJumpScaleFactor = 1f;
	[System.NonSerialized]
	public Vector3 lerpFromStationStartPosition;
	[System.NonSerialized]
	public Vector3 lerpStartScale;
	[System.NonSerialized]
	public Vector3 lerpFromStationStartScale;
	[System.NonSerialized]
	public Quaternion lerpFromStationStartRotation;
	[System.NonSerialized]
	public float lerpFromStationStartOffsetTime;
	[System.NonSerialized]
	public float lerpFromStationStartSpeed;

	AnimationCurve _scaleCurve;

	[System.NonSerialized]
	public float lerpFromTrayAnimationTime = -1;
	[System.NonSerialized]
	public float lerpFromTrayAnimationDuration;
	[System.NonSerialized]
	public Vector3 lerpFromTrayStartPosition;
	[System.NonSerialized]
	public Quaternion lerpFromTrayStartRotation;
	[System.NonSerialized]
	public Vector3 lerpFromTrayStartScale;
	[System.NonSerialized]
	public Vector3 lerpFromTrayEndPosition;
	[System.NonSerialized]
	public Quaternion lerpFromTrayEndRotation;
	[System.NonSerialized]
	public Vector3 lerpFromTrayEndScale;
	float _lerpFromTrayBaseAnimationDuration;
	SceneFood _lerpingIntoSceneFood;

	Quaternion _originalTrayRotation;

	[System.NonSerialized]
	public float _lerpBetweenTrayAndSceneAnimationTime = -1;
	float _lerpBetweenTrayAndSceneAnimationDuration;
	Vector3 _lerpBetweenTrayAndSceneScaleOffset;
	Vector3 _lerpBetweenTrayAndSceneScaleAnimationStart;
	Vector3 _lerpBetweenTrayAndSceneScaleAnimationEnd;
	Vector2AnimationCurve _lerpBetweenTrayAndSceneCurve;
	const float _lerpBetweenTrayAndSceneScaleFactor = 0.75f;
	bool _isOverTray = false;

	//food count
	[System.NonSerialized]
	public Quaternion trayFoodRotation = Quaternion.identity;
	[System.NonSerialized]
	public Quaternion trayFoodRotationStart = Quaternion.identity;
	[System.NonSerialized]
	public Quaternion trayFoodRotationTarget = Quaternion.identity;
	[System.NonSerialized]
	public Vector3 trayFoodCountStartScale;
	[System.NonSerialized]
	public Vector3 trayFoodCountTargetScale;
	[System.NonSerialized]
	public float trayFoodCountStartOffset;
	[System.NonSerialized]
	public float trayFoodCountTargetOffset;
	[System.NonSerialized]
	public float trayFoodCountOffset;
	[System.NonSerialized]
	public float trayFoodCountVerticalOffset;
	[System.NonSerialized]
	public float trayFoodCountStartVerticalOffset;
	[System.NonSerialized]
	public float trayFoodCountTargetVerticalOffset;
	[System.NonSerialized]
	public float trayFoodShadowStart;
	[System.NonSerialized]
	public float trayFoodShadowTarget;
	float _trayFoodShadow = 0f;
	int _shadowFrameChange = 0;
	bool _isVisible = false;
	/// <summary>
	/// The setter stamps the frame only when the value really changes, so trayFoodShadowChanged is
	/// true only during the frame in which a different value was written.
	/// </summary>
	public float trayFoodShadow
	{
		get
		{
			return _trayFoodShadow;
		}
		set
		{
			if (_trayFoodShadow != value)
			{
				_trayFoodShadow = value;
				_shadowFrameChange = Time.frameCount;
			}
		}
	}
	public bool trayFoodShadowChanged
	{
		get
		{
			return Time.frameCount == _shadowFrameChange;
		}
	}

	/// <summary>
	/// The result is only meaningful after FetchRotation has run, so it is fetched lazily here.
	/// </summary>
	public Quaternion GetOriginalTrayRotation()
	{
		if (!_hasFetchedInitialValues)
			FetchInitialValues();
		return _originalTrayRotation;
	}
	/// <summary>
	/// Clearing _hasFetchedInitialValues makes the next LateUpdate re-capture localScale and
	/// rotation for the new food. Setting lerpFromStationScaleAnimationTime to 0 starts the
	/// jump-to-plate scale animation at once.
	/// </summary>
	public void SetFoodInstance(FoodInstance foodInstance)
	{
		_trayManager = RootBehaviour<Game>.Instance.trayManager;
		_isCreationFrame = true;
		_hasFetchedInitialValues = false;
		this.foodInstance = foodInstance;
		meshFilter.sharedMesh = foodInstance.displayMesh;
		meshRenderer.sharedMaterial = RootBehaviour<Game>.Instance.foodManager.GetMaterial(foodInstance, FoodManager.MaterialType.Normal);
		foodInstance.SetMaterialPropertyBlock(meshRenderer);
		_trayCurves = RootBehaviour<Game>.Instance.animationCurveHub.tray;
		ResetJumpAnimationValues();

		lerpFromStationScaleAnimationTime = 0f;
		_lerpFromStationScaleAnimationDuration = _trayCurves.foodJumpToPlateScaleCurve.Duration();

		_lerpFromTrayBaseAnimationDuration = _trayCurves.foodJumpToSceneCurve.Duration();
	}

	/// <summary>
	/// The new animation starts from the current offset, so interrupting a transition midway
	/// continues smoothly instead of snapping. The end offset is (lerpFromStationStartScale -
	/// originalScale) * scaleFactor. With a captured scale of 2, originalScale 1 and factor 0.75,
	/// the offset ends at 0.75 and the base scale becomes 1.75; a factor of 0 returns the offset to
	/// zero.
	/// </summary>
	void AnimateScale(Vector2AnimationCurve curve, float scaleFactor)
	{
		_lerpBetweenTrayAndSceneAnimationTime = 0f;
		_lerpBetweenTrayAndSceneCurve = curve;
		_lerpBetweenTrayAndSceneAnimationDuration = curve.Duration();
		_lerpBetweenTrayAndSceneScaleAnimationStart = _lerpBetweenTrayAndSceneScaleOffset;

		if (!_hasFetchedInitialValues)
			FetchInitialValues();

		Vector3 originalAbsoluteScale = lerpFromStationStartScale;

		_lerpBetweenTrayAndSceneScaleAnimationEnd = (originalAbsoluteScale - originalScale) * scaleFactor;
	}

	/// <summary>
	/// This only acts when the jump is inactive (time below 0). It then restarts both timers and
	/// picks a random start delay in 0..0.05 and a speed multiplier in 0.9..1.1.
	/// </summary>
	public void ResetJumpAnimationValues()
	{
		if (lerpFromStationAnimationTime < 0)
		{
			lerpFromStationAnimationTime = 0;
			lerpFromStationBounceAnimationTime = 0;
			lerpFromStationStartOffsetTime = Random.Range(0, 0.05f);
			lerpFromStationStartSpeed = Random.Range(0.9f, 1.1f);
		}
	}

	public void OnFoodGrab(TrayFoodDragger dragger)
	{
		ResetJumpAnimationValues();
		_trayManager.MoveToOverlayLayer(this, _trayManager.platesTray.IsShowing());
	}

	/// <summary>
	/// The flag is set first. The current localScale becomes the reference for the station start,
	/// tray end and lerp start scales. If the food sits on a plate in a different layer, it is
	/// moved to the overlay layer to match.
	/// </summary>
	void FetchInitialValues()
	{
		_hasFetchedInitialValues = true;
		FetchRotation();
		lerpFromStationStartScale = transform.localScale;
		lerpFromTrayEndScale = lerpFromStationStartScale;
		lerpStartScale = lerpFromStationStartScale;
		if (trayPlate != null)
			if (trayPlate.gameObject.layer != gameObject.layer)
				_trayManager.MoveToOverlayLayer(this, _trayManager.platesTray.IsShowing(), true);
	}

	/// <summary>
	/// World rotation is forced to identity while the bounds are measured, and the previous
	/// rotation is restored at the end, so the transform is left unchanged.
	/// </summary>
	private void FetchRotation()
	{
		var previousRotation = transform.rotation;

		transform.rotation = Quaternion.identity;
		_originalTrayRotation = transform.rotation;

		var unrotatedBounds = foodInstance.GetCombinedBounds();
		transform.Rotate(0,0,90);
		var rotatedBounds = foodInstance.GetCombinedBounds();
		
		// The aspect ratio is folded to be at least 1: sizes 3x1 give 3 and 1x2 give 2. Anything
		// above 1.3 counts as long food.
		float ratio = unrotatedBounds.size.x / unrotatedBounds.size.y;
		if (ratio < 1)
			ratio = 1 / ratio;

		bool longFood = ratio > 1.3f;
		if (trayPlate != null)
		{
			if(trayPlate.plateType == TrayPlateType.Normal)
			{
				// At this point transform.rotation is the 90-degree z turn. Long food keeps that
				// turn when it makes the x extent the larger one; otherwise the identity taken
				// earlier stays.
				if (longFood)
					if (rotatedBounds.size.x > rotatedBounds.size.y)
						_originalTrayRotation = transform.rotation;

				// Long food gets a different tilt than compact food, applied on top of the chosen
				// base rotation.
				_originalTrayRotation = (longFood ? Quaternion.Euler(-30,15,0) : Quaternion.Euler(25, 0, 0)) * _originalTrayRotation;
					
				if (longFood)
				{
					// A random roll of up to 45 degrees either way varies how long items lie on
					// the plate.
					_originalTrayRotation *= Quaternion.Euler(0, 0, Random.Range(-45f, 45f));
					// This is a unit vector along the food's longest local axis, built through the
					// Vector3 index setter (0, 1 or 2). If the rotation points that axis against
					// the blueprint's upSideSign, a 180-degree flip about x reverses it.
					var longuestAxis = Utils.GetLonguestAxis(foodInstance.GetCombinedLocalBounds().size);
					var starboard = new Vector3()
					{
						[longuestAxis] = 1,
					};
					var starboardRotated = _originalTrayRotation * starboard;
					if (starboardRotated.y * foodInstance.blueprint.upSideSign < 0)
					{
						_originalTrayRotation = Quaternion.Euler(180, 0, 0) * _originalTrayRotation;
					}
				}
			}
			else
			{
				if (unrotatedBounds.size.y < rotatedBounds.size.y)
					_originalTrayRotation = transform.rotation;
				if (longFood)
				{
					var longuestAxis = Utils.GetLonguestAxis(foodInstance.GetCombinedLocalBounds().size);
					var starboard = new Vector3()
					{
						[longuestAxis] = 1,
					};
					// On non-normal plates, long food is turned so that its longest axis points
					// straight up, then flipped if that contradicts upSideSign.
					_originalTrayRotation = Quaternion.FromToRotation(starboard, Vector3.up);
					var starboardRotated = _originalTrayRotation * starboard;
					if (foodInstance.blueprint.upSideSign * starboardRotated.y < 0)
					{
						_originalTrayRotation = Quaternion.Euler(180, 0, 0) * _originalTrayRotation;
					}
				}
				else
				{
					_originalTrayRotation = Quaternion.identity;
				}
			}
		}
		transform.rotation = previousRotation;
	}

	bool _isCreationFrame = false;
	public void SetTransitionScaleToSceneScale()
	{
		AnimateScale(RootBehaviour<Game>.Instance.animationCurveHub.tray.foodTransitionFromTrayToSceneScaleCurve, _lerpBetweenTrayAndSceneScaleFactor);
		_isOverTray = false;
	}
	public void SetTransitionScaleToTrayScale()
	{
		AnimateScale(RootBehaviour<Game>.Instance.animationCurveHub.tray.foodTransitionFromSceneToTrayScaleCurve, 1);
		_isOverTray = false;
	}

	[System.NonSerialized]
	public ShadowManager.Shadow _shadow;
	[System.NonSerialized]
	public Vector3 _shadowDisappearTargetPosition;
	/// <summary>
	/// The food's world position is projected to the screen with the tray camera for its layer. A
	/// ray is then cast from the main camera through that screen point onto the station's physics
	/// plane. Only x comes from the hit; y and z keep the stored disappear target. If the ray
	/// misses the plane, the stored target is returned unchanged.
	/// </summary>
	Vector3 GetShadowTarget()
	{
		var station = RootBehaviour<Game>.Instance.stationManager.station;
		var go = this.gameObject;
		var tfPosition = go.transform.position;
		var camera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
		var screenPos = RootBehaviour<Game>.Instance.trayManager.GetTrayCamera(go.layer).WorldToScreenPoint(tfPosition);
		var targetPos = station.physicsPlaneTransform.position;
		Vector3 shadowTargetPosition;
		var backRayFromCamera = camera.ScreenPointToRay(screenPos);
		var trayPlane = new Plane(station.physicsPlaneTransform.forward, targetPos);
		float enter;
		shadowTargetPosition = _shadowDisappearTargetPosition;
		if (trayPlane.Raycast(backRayFromCamera, out enter))
		{
			shadowTargetPosition.x = backRayFromCamera.GetPoint(enter).x;
		}
		return shadowTargetPosition;
	}

	/// <summary>
	/// The order matters: shadow upkeep, touch check, transition offset, plate factor, then either
	/// the station scale animation or food-count scale, the fly-to-scene motion, and finally
	/// visibility and attachment rendering.
	/// </summary>
	public void LateUpdate()
	{
		if (!_hasFetchedInitialValues)
			FetchInitialValues();
		
		if (_shadow != null)
		{
			if (_shadow.IsFreeing())
			{
				_shadow.SetDestroyTarget(GetShadowTarget());
				_shadow.UpdateRotation(transform);
			}
			else
			{
				// A shadow that is no longer freeing is dropped, so later frames skip this block.
				_shadow = null;
			}
		}

		if (dragger != null)
		{
			var touch = dragger.GetTouch();
			if (touch != null)
			{
				var time = Game.time;
				var touchAge = time - touch.StartTime;
				// While a touch stays held past the tap threshold, the jump timers are restarted
				// every frame with fresh random delay and speed.
				if (touchAge > STTouch.timeForTap)
				{
					ResetJumpLerpValues();
				}
			}
		}

		var resultScale = originalScale;

		var station = RootBehaviour<Game>.Instance.stationManager.station;
		var canSpawn = station != null && station.foodCanBeSpawned;
		// Only a dragged item, while the station can't spawn food, is tested against the tray. All
		// other cases count as over the tray. The 0.05 margin applies only when already over the
		// tray, giving hysteresis so the state doesn't flicker at the edge.
		bool isOverTray = !canSpawn && dragger != null ? _trayManager.IsTrayFoodOverTray(this, _isOverTray ? 0.05f : 0) : true;
		if (_isOverTray != isOverTray)
		{
			_isOverTray = isOverTray;
			if (_isOverTray)
			{
				AnimateScale(RootBehaviour<Game>.Instance.animationCurveHub.tray.foodTransitionFromSceneToTrayScaleCurve, 0);
			}
			else
			{
				var scaleFactor = _lerpBetweenTrayAndSceneScaleFactor;
				if (foodInstance.isRoll)
				{
					// Rolls shrink half as much: 0.75 becomes 0.375.
					scaleFactor *= 0.5f;
				}
				AnimateScale(RootBehaviour<Game>.Instance.animationCurveHub.tray.foodTransitionFromTrayToSceneScaleCurve, scaleFactor);
			}
		}

		// The curve output interpolates each component between start and end offsets. Once the
		// time passes the duration, the timer goes to -1 and the offset keeps its last value.
		if (_lerpBetweenTrayAndSceneAnimationTime >= 0)
		{
			_lerpBetweenTrayAndSceneAnimationTime += Time.deltaTime;
			var result = _lerpBetweenTrayAndSceneCurve.EvaluateXYX(_lerpBetweenTrayAndSceneAnimationTime);
			_lerpBetweenTrayAndSceneScaleOffset = Utils.MemberWiseLerp(_lerpBetweenTrayAndSceneScaleAnimationStart, _lerpBetweenTrayAndSceneScaleAnimationEnd, result);

			if (_lerpBetweenTrayAndSceneAnimationTime > _lerpBetweenTrayAndSceneAnimationDuration)
				_lerpBetweenTrayAndSceneAnimationTime = -1;
		}

		resultScale += _lerpBetweenTrayAndSceneScaleOffset;

		if (trayPlate != null)
			resultScale *= trayPlate.GetAnimatedScaleFactor(this);

		if (lerpFromStationScaleAnimationTime >= 0)
		{
			// The animation runs at half speed while the station is transitioning. LerpUnclamped
			// lets curve values outside 0..1 overshoot the target scale.
			lerpFromStationScaleAnimationTime += Time.deltaTime * (RootBehaviour<Game>.Instance.stationManager.IsTransitioning() ? 0.5f : 1f);
			transform.localScale = Vector3.LerpUnclamped(lerpStartScale, resultScale, RootBehaviour<Game>.Instance.animationCurveHub.tray.foodJumpToPlateScaleCurve.Evaluate(lerpFromStationScaleAnimationTime));

			if(lerpFromStationScaleAnimationTime > _lerpFromStationScaleAnimationDuration)
			{
				lerpFromStationScaleAnimationTime = -1f;
			}
		}
		else
		{
			if (trayPlate != null)
			{
				// When no jump scale is running, non-trash-can plates replace the whole computed
				// scale with the food-count scales. The curve's y drives x and z, and its z drives
				// height.
				if (trayPlate.plateType != TrayPlateType.TrashCan)
				{
					if (trayPlate._foodCountTransitionAnimationTime > 0)
					{
						var offsetScaleTransitionResult = _trayCurves.foodCountChangeTrayFoodOffsetScaleTransitionCurve.Evaluate(trayPlate._foodCountTransitionAnimationTime);
						var s = new Vector3(offsetScaleTransitionResult.y, offsetScaleTransitionResult.z, offsetScaleTransitionResult.y);
						resultScale = Utils.MemberWiseLerp(trayFoodCountStartScale, trayFoodCountTargetScale, s);
					}
					else
					{
						resultScale = trayFoodCountTargetScale;
					}
				}
			}
			transform.localScale = resultScale;
		}

		// The end pose is recomputed every frame because the target may move. The rotation is the
		// target's rotation relative to the main camera, re-expressed under the tray camera. If
		// the scene food is gone, the plating food is used as the target instead.
		if (lerpFromTrayAnimationTime >= 0)
		{
			lerpFromTrayAnimationTime += Game.deltaTime;
			var rotationCurve = _trayCurves.foodJumpToSceneRotationCurve;
			var posCurve = _trayCurves.foodJumpToSceneCurve;
			var lFEF = _lerpingIntoSceneFood;
			bool stop = lFEF == null;
			Transform target = null;
			if (!stop)
			{
				target = lFEF.transform;
			}
			else if(foodInstance.platingFood != null)
			{
				target = foodInstance.platingFood.transform;
				stop = false;
				foodInstance.DisableRendering();
			}

			if (!stop)
			{
				var targetPosition = _trayManager.ScenePosToTrayPos(target.position, gameObject.layer);
				lerpFromTrayEndPosition = targetPosition;

				var camera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
				var camRotSmth = Quaternion.Inverse(camera.transform.rotation) * target.rotation;
				lerpFromTrayEndRotation = _trayManager.trayCamera.transform.rotation * camRotSmth;

				// Elapsed time is mapped onto the curve's own length. With a base duration of 0.5
				// and a total of 1, elapsed 0.5 reads the curve at 0.25.
				var curveTime = lerpFromTrayAnimationTime * _lerpFromTrayBaseAnimationDuration / lerpFromTrayAnimationDuration;
				var pos = Utils.MemberWiseLerp(lerpFromTrayStartPosition, lerpFromTrayEndPosition, posCurve.Evaluate(curveTime));
				var rotation = Quaternion.LerpUnclamped(lerpFromTrayStartRotation, lerpFromTrayEndRotation, rotationCurve.Evaluate(curveTime));
				var scale = Vector3.LerpUnclamped(lerpFromTrayStartScale, lerpFromTrayEndScale, _scaleCurve.Evaluate(curveTime));
				transform.SetPositionAndRotation(pos, rotation);
				transform.localScale = scale;
				if (lerpFromTrayAnimationTime > lerpFromTrayAnimationDuration)
					stop = true;
			}
			// Finishing or losing every target destroys this tray food and returns early, skipping
			// the visibility and attachment steps.
			if (stop)
			{
				_lerpingIntoSceneFood = null;
				lerpFromTrayAnimationTime = -1;
				foodInstance.EnableRendering();
				RootBehaviour<Game>.Instance.foodManager.DestroyTrayFood(this);
				return;
			}
		}

		// Anything scaled below 0.01 in world x is treated as invisible and its renderer is
		// disabled, but only when that state changes.
		var visible = meshRenderer.transform.lossyScale.x > 0.01f;
		if (_isVisible != visible)
		{
			_isVisible = visible;
			meshRenderer.enabled = _isVisible;
		}

		// Attachments always render on the creation frame, before renderer visibility has been
		// established.
		if (_isCreationFrame || (meshRenderer.enabled && meshRenderer.isVisible && _isVisible))
		{
			foodInstance.RenderAttachments(transform, FoodManager.MaterialType.Normal);
		}
		_isCreationFrame = false;
	}

	public void ResetJumpLerpValues()
	{
		lerpFromStationAnimationTime = -1f;
		ResetJumpAnimationValues();
	}

	/// <summary>
	/// The food is removed from its previous plate first. Landing in a trash can restarts the jump
	/// values. The rotation is recomputed because it depends on the new plate's type.
	/// </summary>
	public void SetTrayPlate(TrayPlate plate, int level)
	{
		if (trayPlate != null)
			trayPlate.RemoveFood(foodInstance);
		if (plate != null && plate.plateType == TrayPlateType.TrashCan)
			ResetJumpLerpValues();
		trayPlate = plate;
		trayPlateStartTime = Time.time;
		lastTrayPlate = trayPlate;
		_plateLevel = level;
		FetchRotation();
	}

	/// <summary>
	/// The plate reference is cleared only if the food is grabbed from the plate it is currently
	/// on.
	/// </summary>
	public void GrabFromTrayPlate(TrayPlate trayPlate)
	{
		if (this.trayPlate == trayPlate)
			this.trayPlate = null;
	}

	[System.NonSerialized]
	public float _shadowDisappearAnimationTime = -1;
	public void AnimateShadowDisappear(ShadowManager.Shadow shadow)
	{
		_shadow = shadow;
		_shadowDisappearAnimationTime = 0;
		_shadowDisappearTargetPosition = shadow.GetDestroyTarget();
	}

	/// <summary>
	/// The fly-to-scene motion is cancelled and the jump-to-plate scale animation resumes at the
	/// curve time whose x scale best matches the current one. The search starts at 0.15, steps 1%
	/// of the duration, and stops once the difference starts growing.
	/// </summary>
	public void StopLerpIntoSceneAndTransitionToTray()
	{
		_lerpingIntoSceneFood = null;
		lerpFromTrayAnimationTime = -1;

		var seed = transform.localScale.x;
		lerpFromStationScaleAnimationTime = 0.15f;
		var curve = RootBehaviour<Game>.Instance.animationCurveHub.tray.foodJumpToPlateScaleCurve;
		float closestFactor = float.MaxValue;
		while(lerpFromStationScaleAnimationTime < _lerpFromStationScaleAnimationDuration)
		{
			var scale = Mathf.Lerp(lerpStartScale.x, originalScale.x, curve.Evaluate(lerpFromStationScaleAnimationTime));
			var factor = Mathf.Abs(scale - seed);
			if (factor > closestFactor)
			{
				break;
			}
			closestFactor = factor;
			lerpFromStationScaleAnimationTime += _lerpFromStationScaleAnimationDuration * 0.01f;
		}
		_isOverTray = true;
	}

	/// <summary>
	/// Starting and ending poses are captured now. A trip shorter than 2 tray units uses the direct
	/// scale curve and re-enables the food object's physics.
	/// </summary>
	public void LerpIntoScene(SceneFood food, float transitionDuration = 1f, bool disableMakingKinematic = false)
	{
		_lerpingIntoSceneFood = food;
		lerpFromTrayStartPosition = transform.position;
		lerpFromTrayStartRotation = transform.rotation;
		lerpFromTrayStartScale = transform.localScale;
		lerpFromTrayAnimationTime = 0;
		lerpFromTrayAnimationDuration = _lerpFromTrayBaseAnimationDuration * transitionDuration;
		lerpFromTrayEndScale = Vector3.one * GetToSceneRescaleFactor();
		foodInstance.DisableRendering(disableMakingKinematic);

		var targetPos = food.transform.position;
		var targetPosition = _trayManager.ScenePosToTrayPos(targetPos, gameObject.layer);
		lerpFromTrayEndPosition = targetPosition;
		float distanceTransition = Vector3.Distance(lerpFromTrayStartPosition, lerpFromTrayEndPosition);
		if (distanceTransition < 2)
		{
			if (foodInstance.foodGameObject != null)
				foodInstance.foodGameObject.EnablePhysics();
			_scaleCurve = _trayCurves.foodJumpToSceneDirectlyScaleCurve;
		}
		else
		{
			_scaleCurve = _trayCurves.foodJumpToSceneScaleCurve;
		}

		var seed = transform.localScale.x;
		lerpFromTrayAnimationTime = 0;
		// If the jump-to-plate scale was still running, it is cancelled. The fly timer then jumps
		// ahead to the point, within the first 80% of the duration, where the curve's scale best
		// matches the current x scale, so the handoff doesn't pop.
		if (lerpFromStationScaleAnimationTime >= 0)
		{
			lerpFromStationScaleAnimationTime = -1f;
			float closestFactor = float.MaxValue;
			while (lerpFromTrayAnimationTime < lerpFromTrayAnimationDuration * 0.8f)
			{
				var scale = Mathf.Lerp(lerpFromTrayStartScale.x, lerpFromTrayEndScale.x, _scaleCurve.Evaluate(lerpFromTrayAnimationTime * _lerpFromTrayBaseAnimationDuration / lerpFromTrayAnimationDuration));
				var factor = Mathf.Abs(scale - seed);
				if (factor > closestFactor)
				{
					break;
				}
				closestFactor = factor;
				lerpFromTrayAnimationTime += lerpFromTrayAnimationDuration * 0.01f;
			}
		}
	}

	/// <summary>
	/// This is the ratio of the scene food's x width, converted to tray space, to the renderer's
	/// current x width. A projected width of 3 against a renderer width of 1.5 gives 2, which
	/// LerpIntoScene applies uniformly.
	/// </summary>
	float GetToSceneRescaleFactor()
	{
		var foodBounds = foodInstance.GetCombinedBounds();
		var targetMax = _trayManager.ScenePosToTrayPos(foodBounds.max, gameObject.layer);
		var targetMin = _trayManager.ScenePosToTrayPos(foodBounds.min, gameObject.layer);
		var bounds = meshRenderer.bounds;
		var bmax = bounds.max;
		var bmin = bounds.min;
		var factor = Mathf.Abs(targetMax.x - targetMin.x) / Mathf.Abs(bmax.x - bmin.x);
		return factor;
	}
	
	/// <summary>
	/// The dragger is moved too so that dragging continues from the new position.
	/// </summary>
	public void TeleportTo(Vector3 position)
	{
		transform.position = position;
		if (dragger != null)
		{
			(dragger as TrayFoodDragger).TeleportTo(position);
		}
	}

	/// <summary>
	/// This reads the jump timer; ResetJumpAnimationValues keeps it at 0 or above once called.
	/// </summary>
	public bool IsLerping()
	{
		return lerpFromStationAnimationTime >= 0;
	}
}
