/*
 * Shows a food instance in the scene and animates its graphics pivot from a given start pose back
 * to the pose it had when the food was assigned. SetFoodInstance must run first: it records that
 * resting local pose as the lerp end values and creates a shadow. LerpGraphicsIntoScene sets the
 * start pose, and Update then interpolates each frame, telling the station once 85% of the curve
 * duration has passed. The shadow is projected from the tray food's screen position onto the
 * station's physics plane, reconfigured per station, and sent back toward the tray on removal.
 */
using System;
using UnityEngine;


public class SceneFood : MonoBehaviour
{
	[Header("References")]
	public MeshRenderer meshRenderer;
	[NonSerialized] 
	public FoodInstance foodInstance;
	/// <summary>
	/// The mesh renderer's transform, assigned in SetFoodInstance; the lerp, shadow and attachment
	/// code all act on it, so none of them can run before a food instance is set.
	/// </summary>
	private Transform _graphicsPivot;
	[NonSerialized]
	public FoodDragger dragger;
	public FoodManager.MaterialType defaultMaterialType;
  /// <summary>
  /// Set to defaultMaterialType in SetFoodInstance and replaced by SetMaterialType; GetMaterialType
  /// passes it to attachment rendering.
  /// </summary>
  protected FoodManager.MaterialType materialType;
  
	//Lerp into scene values
	private Quaternion _lerpGraphicsStartRot;
	private Quaternion _lerpGraphicsEndRot;
	private Vector3 _lerpGraphicsStartPos;
	private Vector3 _lerpGraphicsEndPos;
	private Vector3 _lerpGraphicsStartScale;
	private Vector3 _lerpGraphicsEndScale;
	private NormalizedVector3AnimationCurve _lerpGraphicsAnimationCurve;
	private bool _isUsingYZForGraphicsScaleLerp;
	/// <summary>
	/// -1 means no lerp is running; Update and IsLerpingGraphics only test for a value of zero or
	/// more.
	/// </summary>
	private float _lerpGraphicsAnimationTime = -1;
	private float _lerpGraphicsAnimationDuration = -1;
  protected ShadowManager.Shadow _shadow;
  /// <summary>
  /// Frame number of the last attachment render, so RenderAttachments draws at most once per frame.
  /// </summary>
  protected int _lastRenderFrame;
  /// <summary>
  /// Raised by SetRendererEnabled(true) and ForceRender, and lowered by every RenderAttachments
  /// call.
  /// </summary>
  protected bool _isPendingToRender;
	[NonSerialized] 
	public bool callDestroyEvent = true;

	//===Monobehaviour==============================================================================

	public virtual void SetFoodInstance (FoodInstance foodInstance) {
    // scale initial aesthetic multiplier - we can't apply this at first as we will be manually setting transform variables to dynamicly inspect food into the scene
    transform.localScale *= foodInstance.scaleFactor;

    //Determine material type of the piece we are looking to instantiate.
    materialType = defaultMaterialType;
		this.foodInstance = foodInstance;
		_graphicsPivot = meshRenderer.transform;

		// The end pose is the pivot's local pose at this moment, so it must be read before
		// LerpGraphicsIntoScene moves the pivot; Update turns it into world space through this
		// object's transform.
		_lerpGraphicsEndPos = _graphicsPivot.localPosition;
		_lerpGraphicsEndRot = _graphicsPivot.localRotation;
		_lerpGraphicsEndScale = _graphicsPivot.localScale;
		// Needs foodInstance already assigned, since it reads displayMesh and trayFood.
		GetShadow();
	}

	public virtual void OnRemoveFoodInstance () {		
		AnimateShadowToTray();
		// PlatingFood instances animate their shadow but skip the station notification.
		if( !(this is PlatingFood) ) {
			RootBehaviour<Game>.Instance.stationManager.station.OnFoodRemovedFromScene(this);
		}
	}

	//===========Function - Misc==================================================================

	public void LerpGraphicsIntoScene(Vector3 startPos, Quaternion startRot, Vector3 startScale, NormalizedVector3AnimationCurve animationCurve = null) {
		// Position and rotation are world space, because the pivot is placed with
		// SetPositionAndRotation; scale is local.
		_lerpGraphicsStartPos = startPos;
		_lerpGraphicsStartRot = startRot;
		_lerpGraphicsStartScale = startScale;

		if (animationCurve == null) {
			animationCurve = RootBehaviour<Game>.Instance.animationCurveHub.food.lerpGraphicsToSceneFromTrayTRSCurve;
		}

		// A time of 0 is what makes Update start advancing the lerp.
		_lerpGraphicsAnimationTime = 0;
		_lerpGraphicsAnimationDuration = animationCurve.Duration();
		_lerpGraphicsAnimationCurve = animationCurve;
		// The pivot is snapped to the start pose at once, so the first visible frame already shows
		// it.
		_graphicsPivot.SetPositionAndRotation(_lerpGraphicsStartPos, _lerpGraphicsStartRot);
		_graphicsPivot.localScale = _lerpGraphicsStartScale;
		// Reset on every call, so AnimateGraphicsScaleLerpWith2Axises only takes effect when it is
		// called after this method.
		_isUsingYZForGraphicsScaleLerp = false;

		OnLerpGraphics();
	}

	/// <summary>
	/// Changes which curve channels Update uses for rotation and scale in the current lerp.
	/// </summary>
	public void AnimateGraphicsScaleLerpWith2Axises() {
		_isUsingYZForGraphicsScaleLerp = true;
	}

	public virtual bool IsLerpingGraphics() {
		return _lerpGraphicsAnimationTime >= 0;
	}

	public virtual float GetPhysicsPlaneOffset() {
		return 0;
	}

	public virtual void OnLerpGraphics() {}

	public virtual void OnStationChange () {
		SetStationShadowConfig();
	}

	//===========Function - Shadow==================================================================

	protected void GetShadow () {
		// Runs once per food; a food with no display mesh gets no shadow.
		if( _shadow == null && foodInstance.displayMesh != null ) {
			_shadow = ShadowManager.DoShadowFor(GetRenderTransform().gameObject, Vector3.one,1,ShadowShapeEnum.None);

			// Stays at zero when there is no tray food or the ray misses the plane.
			Vector3 shadowTargetPos = Vector3.zero;
			Station station = RootBehaviour<Game>.Instance.stationManager.station;

			float appearDelay = 0.5f;
			float cutoffPercentage = 0.0f;
			Vector2AnimationCurve appearCurve = RootBehaviour<Game>.Instance.animationCurveHub.shadows.appearOffsetScaleCurve;

			if( foodInstance.trayFood != null ) {
				// The tray food's world point is turned into a screen point by its tray camera and
				// then cast from the main camera onto the station plane, so the shadow starts
				// under where the food showed on screen.
				Vector3 originalWorldPos = foodInstance.trayFood.transform.position;
				Camera cameraPointedToThisTrayFood = RootBehaviour<Game>.Instance.trayManager.GetTrayCamera(foodInstance.trayFood.gameObject.layer);
				Vector3 screenPos = cameraPointedToThisTrayFood.WorldToScreenPoint(originalWorldPos);
				Camera mainCamera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
				Ray ray = mainCamera.ScreenPointToRay(screenPos);
				
				float planeRaycastDistance;
				Vector3 planeTargetPos = station.physicsPlaneTransform.position;
				Plane plane = new Plane(station.physicsPlaneTransform.forward, station.physicsPlaneTransform.position);
				if( plane.Raycast(ray, out planeRaycastDistance) ) {
					shadowTargetPos = ray.GetPoint(planeRaycastDistance);
				}

				// A station whose gravity has a y component is a wall: the point is kept no lower
				// than the plane origin and moved 1 unit along z.
				if( station.gravity.y != 0 ) {//Wall
					shadowTargetPos.y = Mathf.Max(shadowTargetPos.y,planeTargetPos.y);
					shadowTargetPos.z += 1;
				}

				if( foodInstance.trayFood.dragger != null ) {
					// A tray food that is being dragged shows its shadow after 0.25 s instead of
					// 0.5 s.
					appearDelay = 0.25f;
				}
			} else {//If there is no tray food
				// With no tray food, the shadow appears with full cutoff and uses the cut-offset
				// curve.
				cutoffPercentage = 1;
				appearCurve = RootBehaviour<Game>.Instance.animationCurveHub.shadows.appearFromCutOffsetScaleCurve;
			}

			_shadow.AnimateShadowAppear(shadowTargetPos, appearDelay, cutoffPercentage, appearCurve.x, appearCurve.y);

			// On RollMat stations the second rotation flag is false.
			bool followRotation = station.type != StationType.RollMat;
			_shadow.FollowRotation(true, followRotation);

			// For rolls SetShadowMesh already applies the station config; the call below applies
			// it again after the scale factor is set.
			SetShadowMesh();
			_shadow.SetShadowScaleFactor(foodInstance.scaleFactor);
			SetStationShadowConfig();
		}
	}
		
	protected void SetShadowMesh () {
		_shadow.SetMesh(foodInstance.GetShadowMesh());

		// A roll's shadow scale depends on mesh bounds, so a new mesh needs the config again.
		if( foodInstance.isRoll ) {
			SetStationShadowConfig();
		}
	}

	protected void SetStationShadowConfig() {
		Station station = RootBehaviour<Game>.Instance.stationManager.station;
		bool isWall = station.gravity.y != 0;
		// The height axis is y (1) on walls and z (2) otherwise.
		int heightDimension = isWall ? 1 : 2;

		if( _shadow != null ) {
			// Worked example: a wall with a non-roll food gives (1.3, 1.3, 1.3), then z × 1.1 =
			// 1.43 and height y = 0.1, so (1.3, 0.1, 1.43); a floor gives (1.2, 1.2, 0.5).
			Vector3 shadowScale = Vector3.one * (isWall ? 1.3f : 1.2f);
			if( !foodInstance.isRoll ) {
				shadowScale[isWall ? 2 : 1] *= (isWall ? 1.1f : 1.0f);
			} else {//If rolled do a more stretched vertically thicker shadow.
				Vector3 relativeBounds = new Vector3(1.0f,0.3f,0.3f);
				// Bounds are divided by (1, 0.3, 0.3) per axis; e.g. size (2, 0.6, 0.6) gives (2,
				// 2, 2), then x becomes 2.4, the non-height axis 2.2, and the height axis is
				// overwritten below.
				shadowScale = Utils.MemberWiseDivision(foodInstance.displayMesh.bounds.size, relativeBounds);
				shadowScale.x *= 1.2f;
				shadowScale[isWall ? 2 : 1] *= 1.1f;
				_shadow.keepScale = true;
			}
			shadowScale[heightDimension] = isWall ? 0.1f : 0.5f;
			_shadow.SetShadowOffset(Vector3.zero);
			_shadow.SetShadowDirection(heightDimension);
			_shadow.SetShadowScale(shadowScale);
			// The shadow plane is locked to the station plane's coordinate along the height axis.
			_shadow.LockShadowPlane(station.physicsPlaneTransform.transform.position[heightDimension], true);
			_shadow.LockShadowConfiguration(-1,GetPhysicsPlaneOffset(),1);
		}
		// Runs even without a shadow, so the food's own shadow axis and property block are always
		// refreshed.
		foodInstance.RenderShadowAxis(heightDimension);
		MaterialPropertyBlock mpb = foodInstance.GetPropertyBlock();
		if( mpb != null ) {
			meshRenderer.SetPropertyBlock(mpb);
		}
	}

	protected void AnimateShadowToTray () {
		if( _shadow != null ) {
			Station station = RootBehaviour<Game>.Instance.stationManager.station;
			// The offset stays zero when there is no tray food or the ray misses, so the shadow
			// fades where it is.
			Vector3 posOffset = Vector3.zero;
			TrayFood trayFood = foodInstance.trayFood;
			if( trayFood != null ) {
				TrayPlate trayPlate = trayFood.trayPlate;
				Vector3 targetPosition;
				GameObject trayPlateGameObject = trayFood.gameObject;
				if( trayPlate != null ) {
					trayPlateGameObject = trayPlate.gameObject;
					// With a plate, the target is the plate's animated position; without one it is
					// the tray food's position lowered 2.5 in y.
					targetPosition = trayPlate.GetAnimatedTargetPosition();
				} else {
					targetPosition = trayPlateGameObject.transform.position;
					targetPosition.y -= 2.5f;
				}
				Camera mainCamera = RootBehaviour<Game>.Instance.cameraManager.mainCamera;
				Vector3 screenPos = RootBehaviour<Game>.Instance.trayManager.GetTrayCamera(trayPlateGameObject.layer).WorldToScreenPoint(targetPosition);
				Vector3 planeTargetPos = station.physicsPlaneTransform.position;
				Ray ray = mainCamera.ScreenPointToRay(screenPos);
				Plane plane = new Plane(station.physicsPlaneTransform.forward, planeTargetPos);

				float planeRaycastDistance;
				if( plane.Raycast(ray, out planeRaycastDistance) ) {
					Vector3 shadowTargetPos = ray.GetPoint(planeRaycastDistance);

					if( station.gravity.y != 0 ) {//Wall
						shadowTargetPos.y = Mathf.Max(planeTargetPos.y,shadowTargetPos.y);
						shadowTargetPos.z += 1;
					}
					// The world offset from the shadow's current place to the projected tray
					// point, using the same wall rule as GetShadow.
					posOffset = shadowTargetPos - _shadow.transform.position;
				}
			}
			// The animation lasts 5 while the tray food is dragged and 3.5 otherwise.
			float animationTime = foodInstance.trayFood != null && foodInstance.trayFood.dragger != null ? 5 : 3.5f;
			_shadow.DestroyWithAnimation(posOffset, animationTime);
			if( foodInstance.trayFood != null ) {
				foodInstance.trayFood.AnimateShadowDisappear(_shadow);
			}
			// Cleared so later calls do nothing and GetShadow can build a fresh shadow.
			_shadow = null;
		}
	}

	public void UpdateLerpGraphicsScale() {
		// Copying the end scale into the start scale keeps scale fixed at its end value for the
		// rest of a running lerp.
		_lerpGraphicsStartScale = _lerpGraphicsEndScale;
	}

	public void Update () {
		//Lerp to actual dynamic values
		if( _lerpGraphicsAnimationTime >= 0 ) {
			// The previous time is kept so the 85% callback fires on the single frame that crosses
			// it.
			float previousTime = _lerpGraphicsAnimationTime;
			_lerpGraphicsAnimationTime += Time.deltaTime;
			Vector3 curveSample = _lerpGraphicsAnimationCurve.Evaluate(_lerpGraphicsAnimationTime);
			// The end position is taken to world space each frame, so the lerp follows this object
			// if it moves; the unclamped lerp lets curve values outside 0–1 overshoot.
			Vector3 position = Vector3.LerpUnclamped(_lerpGraphicsStartPos, transform.TransformPoint(_lerpGraphicsEndPos), curveSample.x);
			float slerpValueForRotation;
			Vector3 scale;
			// In two-axis mode, curve x drives position and rotation, y drives the x and z scale
			// and z drives the y scale; otherwise x is position, y is rotation and z is uniform
			// scale.
			if( _isUsingYZForGraphicsScaleLerp ) {
				slerpValueForRotation = curveSample.x;
				scale = Utils.MemberWiseLerp(_lerpGraphicsStartScale, _lerpGraphicsEndScale, new Vector3(curveSample.y, curveSample.z, curveSample.y));
			} else {
				slerpValueForRotation = curveSample.y;
				scale = Vector3.LerpUnclamped(_lerpGraphicsStartScale, _lerpGraphicsEndScale, curveSample.z);
			}
			Quaternion rotation = Quaternion.LerpUnclamped(_lerpGraphicsStartRot, transform.rotation * _lerpGraphicsEndRot, slerpValueForRotation);
			_graphicsPivot.SetPositionAndRotation(position, rotation);
			_graphicsPivot.localScale = scale;

			// E.g. a duration of 1.0 gives a threshold of 0.85, crossed on the frame where time
			// goes from below to at or above 0.85.
			float percentageToFinishEarlyTray = _lerpGraphicsAnimationDuration * 0.85f;
			if( previousTime < percentageToFinishEarlyTray && _lerpGraphicsAnimationTime >= percentageToFinishEarlyTray) {
				RootBehaviour<Game>.Instance.stationManager.station.OnFinnishFoodLerp(this);
			}
			// The frame that passes the duration is still drawn with its sampled pose before the
			// lerp stops.
			if( _lerpGraphicsAnimationTime > _lerpGraphicsAnimationDuration ) {
				_lerpGraphicsAnimationTime = -1;
			}
		}
	}

	public float GetNormalizedLerpGraphicsAnimationTime () {
		return _lerpGraphicsAnimationTime / _lerpGraphicsAnimationDuration;
	}

	public Transform GetRenderTransform () {
		return _graphicsPivot;
	}

	protected virtual FoodManager.MaterialType GetMaterialType () {
		return materialType;
	}

	public void SetMaterialType (FoodManager.MaterialType materialType) {
		this.materialType = materialType;
		// The shared material comes from FoodManager for this food and type.
		meshRenderer.sharedMaterial = RootBehaviour<Game>.Instance.foodManager.GetMaterial(foodInstance,this.materialType);
	}

	public void ResetMaterialType () {
		SetMaterialType(defaultMaterialType);
	}

	public virtual void SetRendererEnabled (bool enabled) {
		meshRenderer.enabled = enabled;
		if( enabled ) {
			_isPendingToRender = true;
		}
	}

	public void ForceRender () {
		_isPendingToRender = true;
	}

  public void RenderAttachments () {
    int frame = Time.frameCount;
    // Repeated calls in the same frame draw once, while the pending flag is cleared by each call.
    if( _lastRenderFrame != frame ) {
			_lastRenderFrame = frame;
			foodInstance.RenderAttachments(_graphicsPivot, GetMaterialType());
    }
		_isPendingToRender = false;
  }

	public Quaternion GetEndRotation () {
		return _lerpGraphicsEndRot;
	}

	public Vector3 GetEndScale () {
		return _lerpGraphicsEndScale;
	}

	public void OnDestroy () {
		if( callDestroyEvent ) {
			Game game = RootBehaviour<Game>.Instance;
			// Game or its foodManager may already be gone when the object is destroyed, so both
			// are checked.
			if( game != null ) {
				FoodManager foodManager = game.foodManager;
				if( foodManager != null ) {
					foodManager.RemoveUnityDestroyedSceneFood(foodInstance);
				}
			}
		}
	}
}
