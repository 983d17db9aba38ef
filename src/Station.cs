/*
 * Holds one station's settings for the tray, physics, heat, navigation and camera, and passes the
 * station lifecycle on to the ToolGUI components found under it. Setup caches those ToolGUIs and
 * the shared StationManager and StationDragging. After that, the OnStationEnable, Start, Update,
 * End and Disable hooks each forward to every cached ToolGUI. Touch rays are cast against the
 * ToolGUI layer to select or release the tool whose collider was hit, and a release is ignored
 * while the station view is being dragged. The empty virtual hooks let subclasses react to food
 * and condiment events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Station : MasterBehaviour {
	[NonSerialized] public StationGroup stationGroup;
	[NonSerialized, Header("Station configuration")]
	public int arrayIndex = -1;
	public StationType type;
	public StationSetupType setupType;
	public bool toolSelectionOnStationEntry = true;
	public BoxCollider touchCollider;

	public ToolGUI selectedToolGUI;
	public SAEffect stationIntroSound;

	[Header("Condiment particle colliders")]
	public bool isInterestedInCollisionsWithNonFoods;
	public Collider[] particleColliders;

	[Header("Navigation bar configuration")]
	public StationNavigationButtonType leftNavigationButton;
	public StationNavigationButtonType rightNavigationButton;

	[Header("Tray configuration")]
	public bool showTrayButton = true;
	public bool spawningFoodFromTrayClosesTray;
	public bool foodCanChangeStation = true;
	public bool foodCanBeSpawned = true;
	public bool moveFoodBetweenStations;
	public Vector3 openTrayOffset;
	public Vector3 openTrayRotation;
	public float grabFoodRadius = 0.2f;

	[Header("Movement limits")]
	public Vector2 movementLimits = new Vector2(-1f, 1f);
	/// <summary>
	/// Starts at -1, the same default StationLimitsHub.StationLimit uses for its per-station
	/// limits.
	/// </summary>
	[NonSerialized] public int sceneFoodCountLimit = -1;
	[NonSerialized] public float sceneFoodAreaLimit = -1f;

	public Vector3 gravity = new Vector3(0f, -9.81f, 0f);
	public float angularDrag = 0.05f;
	
	[Header("Transform references")]
	public Transform cameraSetup;
	public StationCameraConfiguration cameraConfiguration;

	[Header("Interaction configuration")]
	public bool applyInteractionSettings = false;

	[Header("Heat")]
	public bool enableeHeatDissipation = true;
	public bool enableHeatSteam = true;
	public bool enableHeatBubles = true;

	[Header("Physics configuration")]
	public Transform physicsPlaneTransform;

	public float linearDrag;

	public bool depthFakePhysicsEnabled;

	[Header("Dragger")]
	public SceneFoodDragger foodDraggerPrefab;

	[Header("Food spawn")]
	public Transform foodSpawnTransform;

	[Header("Colliders")]
	public bool createPhysicalFoodLimit;

	private ToolGUI[] _toolGUIs;
	private StationDragging _stationDragging;
	protected StationManager _stationManager;
	private bool _stationVisited;
	private Collider2D[] _sideColliders;

	public bool stationStarted { get; private set; }
	/// <summary>
	/// True when gravity points up or is near zero. The default (0, -9.81, 0) gives false, and (0,
	/// 9.81, 0) or a zero vector give true.
	/// </summary>
	public bool IsFlipped() { return gravity.y > -0.01f; }

	/// <summary>
	/// Falls back to cameraSetup so that GetTargetTransform and StationViewportToWorldPoint always
	/// have a camera pose. This assumes cameraConfiguration itself exists.
	/// </summary>
	public override void Init() {
		base.Init();

		if (cameraConfiguration.cameraTransform == null) {
			cameraConfiguration.cameraTransform = cameraSetup;
		}
	}

	/// <summary>
	/// Must run before any touch or lifecycle method, because they all iterate _toolGUIs. If no
	/// tool was assigned in the inspector, the first ToolGUI in hierarchy order becomes the default
	/// selection.
	/// </summary>
	public override void Setup() {
		stationStarted = false;
		_toolGUIs = GetComponentsInChildren<ToolGUI>();
		_stationManager = Game.Instance.stationManager;
		_stationDragging = _stationManager.stationDragging;
		if (selectedToolGUI == null && _toolGUIs.Length > 0) {
			selectedToolGUI = _toolGUIs[0];
		}
	}

	/// <summary>
	/// Casts up to 100 units against the ToolGUI layer only. The first cached ToolGUI that owns the
	/// hit collider is selected and passes out its drag-sensitivity flag. On a miss, or a collider
	/// owned by no ToolGUI, it returns false with the flag false.
	/// </summary>
	public bool SelectToolFromTouchRay(Ray touchRay, STTouch touch, out bool decreaseSensitivityToStartDrag) {
		RaycastHit hitInfo;
		if (Physics.Raycast(touchRay, out hitInfo, 100f, 1 << ToolGUI.layer)) {
			Collider touchedCollider = hitInfo.collider;
			for (int i = 0; i < _toolGUIs.Length; i++) {
				var toolGUI = _toolGUIs[i];
				if (toolGUI.HasCollider(touchedCollider)) {
					SelectToolGUI(toolGUI, touch);
					decreaseSensitivityToStartDrag = toolGUI.decreaseSensitivityToStartDrag;
					return true;
				}
			}
		}
		decreaseSensitivityToStartDrag = false;
		return false;
	}

	/// <summary>
	/// Uses the same lookup as selection, but ReleaseToolGUI still decides whether the release
	/// actually reaches the tool.
	/// </summary>
	public void ReleaseToolFromTouchRay(Ray touchRay, STTouch touch) {
		RaycastHit hitInfo;
		if (Physics.Raycast(touchRay, out hitInfo, 100f, 1 << ToolGUI.layer)) {
			Collider touchedCollider = hitInfo.collider;
			for (int i = 0; i < _toolGUIs.Length; i++) {
				var toolGUI = _toolGUIs[i];
				if (toolGUI.HasCollider(touchedCollider)) {
					ReleaseToolGUI(toolGUI, touch);
					break;
				}
			}
		}
	}

	public virtual void OnStationEnable() {
		for (int i = 0; i < _toolGUIs.Length; i++) {
			_toolGUIs[i].OnStationEnable();
		}
	}

	/// <summary>
	/// Re-presses the remembered tool with a null touch. It then sets FoodManager.grabbingRadius,
	/// which is static, so the value from the station started most recently stays in effect.
	/// </summary>
	public virtual void OnStationStart() {
		stationStarted = true;
		if (toolSelectionOnStationEntry && selectedToolGUI != null) {
			selectedToolGUI.PressOnToolGUI(null);
		}
		if (applyInteractionSettings) {
			FoodManager.grabbingRadius = grabFoodRadius;
		} else {
			FoodManager.grabbingRadius = FoodManager.defaultGrabbingRadius;
		}
		for (int i = 0; i < _toolGUIs.Length; i++) {
			_toolGUIs[i]._OnStationStart();
		}
		// The intro sound plays only on the first start of this station instance, because
		// _stationVisited is never reset.
		if (!_stationVisited && stationIntroSound != null) {
			AudioManager.PlayEffect(stationIntroSound);
		}
		_stationVisited = true;
		// Builds two 1x10 BoxCollider2D walls, one at the left edge and one at the right edge of
		// the station's viewport (x 0 and 1, y 0.5), at the depth of the physics plane. Offsets of
		// +0.5 and -0.5 shift each box by half its width, so one face lies on the edge point.
		if (createPhysicalFoodLimit) {
			// The walls are created once and reused on later starts.
			if (_sideColliders == null || _sideColliders.Length == 0) {
				_sideColliders = new Collider2D[2];
				var colliderSize = new Vector2(1f, 10f);

				var leftColliderObj = new GameObject();
				leftColliderObj.transform.parent = trans;
				var leftCollider = leftColliderObj.AddComponent<BoxCollider2D>();
				leftCollider.size = colliderSize;
				leftCollider.offset = new Vector2(0.5f, 0f);
				var leftPosWorld = cameraConfiguration.StationViewportToWorldPoint(new Vector2(0f, 0.5f), physicsPlaneTransform.position);
				leftColliderObj.transform.position = leftPosWorld;
				_sideColliders[0] = leftCollider;

				var rightColliderObj = new GameObject();
				rightColliderObj.transform.parent = trans;
				var rightCollider = rightColliderObj.AddComponent<BoxCollider2D>();
				rightCollider.size = colliderSize;
				rightCollider.offset = new Vector2(-0.5f, 0f);
				var rightPosWorld = cameraConfiguration.StationViewportToWorldPoint(new Vector2(1f, 0.5f), physicsPlaneTransform.position);
				rightColliderObj.transform.position = rightPosWorld;
				_sideColliders[1] = rightCollider;
			}
		}
	}

	public virtual void OnStationUpdate() {
		for (int i = 0; i < _toolGUIs.Length; i++) {
			_toolGUIs[i]._OnStationUpdate();
		}
	}

	public virtual void OnMoveSceneFoodToTray() { }

	/// <summary>
	/// The stationStarted guard makes repeated calls track the exit and notify the tools only once.
	/// The tracked type comes from the manager's current station, not from this.type.
	/// </summary>
	public virtual void OnStationEnd() {
		if (stationStarted) {
			stationStarted = false;
			Tracking.OnStationExit(Game.Instance.stationManager.station.type);
			for (int i = 0; i < _toolGUIs.Length; i++) {
				_toolGUIs[i]._OnStationEnd();
			}
		}
	}

	public virtual void OnStationTransitionIn() { }

	public virtual void OnStationTransitionOut() {

	}

	public virtual void OnStationDisable() {
		for (int i = 0; i < _toolGUIs.Length; i++) {
			_toolGUIs[i].OnStationDisable();
		}
	}

	/// <summary>
	/// The parameter shadows the field. A tool that cannot be remembered clears the selection, so
	/// OnStationStart will not re-press it, but it is still pressed here.
	/// </summary>
	protected virtual void SelectToolGUI(ToolGUI selectedToolGUI, STTouch touch = null) {
		if (selectedToolGUI.canBeRememberedAsSelectedToolGUI) {
			this.selectedToolGUI = selectedToolGUI;
		} else {
			this.selectedToolGUI = null;
		}
		selectedToolGUI.PressOnToolGUI(touch);
	}

	/// <summary>
	/// Only the remembered selection is released, and only when no station drag is active. A tool
	/// that cannot be remembered therefore never receives ReleaseOnToolGUI through this path.
	/// </summary>
	protected virtual void ReleaseToolGUI(ToolGUI releasedToolGUI, STTouch touch = null) {
		if (!_stationDragging.IsDragging() && this.selectedToolGUI == releasedToolGUI) {
			releasedToolGUI.ReleaseOnToolGUI(touch);
		}
	}

	public virtual void OnFoodRemovedFromScene(SceneFood food) { }

	public virtual void OnFinnishFoodLerp(SceneFood food) { }

	public virtual void OnCondimentParticleCollision(Condiment condiment, ParticleCollisionEvent particleCollisionEvent) { }

	public virtual void OnCondimentParticleEnter(Condiment condiment, Vector3 position) { }

	public virtual FoodInstance TryGettingDraggedFood(FoodInstance foodInstance) { return null; }

	public virtual bool InterceptTouch(STTouch touch) { return false; }

	/// <summary>
	/// Always returns a new list, which is empty if Setup has not cached the ToolGUIs yet.
	/// </summary>
	public List<ToolGUI> GetToolGUIsWithToolTypeInArray(List<ToolType> toolTypes) {
		var d = new List<ToolGUI>();
		if (_toolGUIs != null) {
			for (int i = 0; i < _toolGUIs.Length; i++) {
				if (toolTypes.Contains(_toolGUIs[i].tool)) {
					d.Add(_toolGUIs[i]);
				}
			}
		}
		return d;
	}

	/// <summary>
	/// Gives the pose that StationDragging moves toward: the camera transform if set, otherwise the
	/// station's own transform.
	/// </summary>
	public Transform GetTargetTransform() {
		if (cameraConfiguration != null && cameraConfiguration.cameraTransform != null) {
			return cameraConfiguration.cameraTransform;
		}
		return this.trans;
	}

	public Transform GetFoodSpawnTransform() {
		return foodSpawnTransform == null ? physicsPlaneTransform : foodSpawnTransform;
	}

	/// <summary>
	/// The normal is the physics plane's forward axis. An offset of 0.5 moves the plane origin 0.5
	/// units along that axis.
	/// </summary>
	public Plane GetFoodSpawnPlane(float offset = 0f) {
		Vector3 planeOrigin = physicsPlaneTransform.position;
		Vector3 normal = physicsPlaneTransform.forward;
		if (offset != 0f) {
			planeOrigin += normal * offset;
		}
		var plane = new Plane(normal, planeOrigin);
		return plane;
	}

	/// <summary>
	/// True for any nonzero vertical gravity, including flipped gravity.
	/// </summary>
	public bool HasVerticalView() {
		return Mathf.Abs(gravity.y) > 0f;
	}

	public SceneFoodDragger GetFoodDraggerPrefab() {
		return foodDraggerPrefab;
	}

	public virtual void OnFoodCreate(Food food) { }
}
