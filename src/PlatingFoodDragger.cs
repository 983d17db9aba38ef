/*
 * Drags a food item above the plating station, with a line and a pulsing dot showing where it
 * would land. GrabFood caches the station objects, binds the touch and calls DraggingFoodStart.
 * Each fixed-step touch update moves the food toward a clamped target and calls
 * DraggingFoodUpdate. That method casts down for food to stack on or else finds the nearest grid
 * cell, playing hints and sounds. ReleaseFood ends the drag through DraggingFoodEnd, and a tap
 * with the tray open sends the food to the tray instead. The station, tool and grid are static, so
 * all instances share them after the first grab.
 */
using UnityEngine;

public class PlatingFoodDragger : SceneFoodDragger
{
	public GameObject platingDotGui;

	[System.NonSerialized]
	public SelectionGUI selectionGui;

	private PlatingFood _draggedFood;

	private static PlatingStation _platingStation;

	private static PlatingTool _platingTool;

	private static FoodGrid _foodGrid;

	private FoodGridCell _closestFoodGridCell;

	private STTouch _touch;

	private AudioHubRestaurant.Presentation _audio;

	private LineGUI _lineGui;

	private float _lineGuiStartingWidth = 0.02f;

	private float _lineGuiEndingWidth = 0.02f;

	private float _lineGuiUvOffset;

	private Vector3 _linePosEndSmooth;

	private Transform _platingDotTransform;

	private Renderer _platingDotRenderer;

	private Vector3 _platingDotInitScale;

	private Quaternion _platingDotInitRotation;

	private Vector3 _lastGridCellPosition;

	/// <summary>
	/// -1 means no cell yet, so the first cell found in each drag counts as a change and plays its
	/// sound.
	/// </summary>
	private int _lastGridCellIndex = -1;

	private int _gridIndicationIndex;

	/// <summary>
	/// Play id of the last grid-cell sound, -1 until one has played; the next cell change stops it
	/// before starting another.
	/// </summary>
	private int _gridIndicationID = -1;

	private Material _platingDotMaterial;

	private int _alphaID;

	private float _smoothDotAlpha;

	private bool _isTrayDrag;

	/// <summary>
	/// Screen-space offset from touch to food, passed to touch.ToRay so the food keeps its offset
	/// under the finger instead of jumping to it.
	/// </summary>
	private Vector2 _initTouchToFoodDelta;

	private float _startDragFoodY;

	private Vector3 _foodTouchPos;

	/// <summary>
	/// Vertical lift added to the food's target, recomputed in each DraggingFoodUpdate.
	/// </summary>
	private float _groundingOffset;

	private PlatingFood _lastBouncedFood;

	private FoodGridCell _lastGridCell;

	protected override void Awake()
	{
		base.Awake();
		_platingDotTransform = platingDotGui.transform;
		_platingDotRenderer = platingDotGui.GetComponent<Renderer>();
		_platingDotInitScale = _platingDotTransform.localScale;
		_platingDotInitRotation = _platingDotTransform.rotation;
		// The dot starts hidden at zero scale; DraggingFoodUpdate lerps it up around the stored
		// scale.
		_platingDotTransform.localScale = Vector3.zero;
		// A per-renderer copy, so setting _Alpha fades only this dragger's dot and not other users
		// of the shared material.
		_platingDotRenderer.material = new Material(_platingDotRenderer.sharedMaterial);
		_platingDotMaterial = _platingDotRenderer.material;
		_alphaID = Shader.PropertyToID("_Alpha");
		_platingDotRenderer.enabled = false;
	}

	protected override void Start()
	{
		_audio = AudioHub.restaurant.presentation;
	}

	protected override void GrabFood(FoodInstance foodInstance, STTouch touch, FoodDragger originalDragger = null)
	{
		// Resolved once, on the first grab by any instance, because these fields are static.
		if (_platingStation == null)
		{
			_platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
			_foodGrid = _platingStation.mainFoodGrid;
			_platingTool = _platingStation.platingTool;
		}
		_touch = touch;
		selectionGui = _platingStation.platingTool.GetSelectionGui();
		_draggedFood = foodInstance.transform.GetComponent<PlatingFood>();
		_draggedFood.gameObject.layer = LayerMask.NameToLayer("DraggedPlatingFood");
		_draggedFood.dragger = this;
		// A dragger handed over from another dragger marks a drag that came from the tray.
		_isTrayDrag = originalDragger != null;
		_initTouchToFoodDelta = Vector2.zero;
		_lastGridCellIndex = -1;
		DraggingFoodStart(_isTrayDrag);
	}

	protected override void ReleaseFood(FoodInstance foodInstance, bool isIntentionalReleaseByPlayer)
	{
		// OnTouchEnd's tap-to-tray path may already have cleared ownership; then the food is not
		// added to the plate.
		if (_draggedFood.dragger == this)
		{
			if (isIntentionalReleaseByPlayer)
			{
				_platingStation.platingTool.AddFoodToPlate(_draggedFood);
			}
			_draggedFood.dragger = null;
		}
		DraggingFoodEnd();
		_lastBouncedFood = null;
		_lastGridCell = null;
		_draggedFood = null;
	}

	protected override void OnTouchStart(STTouch touch)
	{
		Vector2 foodScreenPos = SingleBehaviour<SimplyTouch>.Instance.MainCamera.WorldToScreenPoint(_draggedFood.transform.position);
		_initTouchToFoodDelta = foodScreenPos - touch.Position;
		_foodTouchPos = ClampPos(TouchToPos(touch) + new Vector3(0f, _groundingOffset));
	}

	protected override void OnTouchFixedUpdate(STTouch touch)
	{
		if (!(_draggedFood != null) || touch.Tapped)
		{
			return;
		}
		Vector3 target;
		if (_draggedFood.IsRotating())
		{
			// While rotating, finger movement is folded into the offset and the stored position
			// reused, so the food holds still and does not jump when rotation ends.
			_initTouchToFoodDelta += touch.PrevPosition - touch.Position;
			target = ClampPos(_foodTouchPos + new Vector3(0f, _groundingOffset));
		}
		else
		{
			_foodTouchPos = TouchToPos(touch);
			target = ClampPos(_foodTouchPos + new Vector3(0f, _groundingOffset));
		}
		DraggingFoodUpdate();
		// Moves 10*deltaTime of the remaining distance per step; with a 0.02 s step that is 20%.
		_draggedFood.transform.position = Vector3.Lerp(_draggedFood.transform.position, target, Time.deltaTime * 10f);
	}

	protected override void OnTouchEnd(STTouch touch, bool canceled = false)
	{
		base.OnTouchEnd(touch, canceled);
		// A tap, not a drag, on food this dragger owns while the tray is open sends the food to
		// the tray.
		if (_draggedFood != null && !_draggedFood.IsRotating() && touch.Tapped && _trayManager.IsOpen() && _draggedFood.dragger == this)
		{
			_draggedFood.dragger = null;
			if (_draggedFood != null && _draggedFood.gameObject != null)
			{
				if (!_platingStation.platingTool.IsPartOfDraggingStack(_draggedFood))
				{
					_foodManager.PassFoodToTray(_draggedFood, TrayPlateType.Temporal);
				}
				else
				{
					// Food in the dragged stack is detached and the rest of the stack put back
					// before it goes to the tray.
					_platingStation.platingTool.RemoveFromDraggedStack(_draggedFood);
					_platingStation.platingTool.PutDraggedStackBack();
					_foodManager.PassFoodToTray(_draggedFood, TrayPlateType.Temporal);
				}
				RootBehaviour<Game>.Instance.foodAudioController.PlayFoodThrown(_draggedFood.foodInstance);
			}
		}
	}

	private Vector3 ClampPos(Vector3 pos)
	{
		Vector3 position = _foodGrid.gridTransform.position;
		Vector3 offsetFromGrid = pos - position;
		Vector2 horizontalOffset = new Vector2(offsetFromGrid.x, offsetFromGrid.z);
		// Keeps the food within 1 unit of the grid centre horizontally: an x/z offset of (3, 4)
		// becomes (0.6, 0.8).
		horizontalOffset = Vector2.ClampMagnitude(horizontalOffset, 1f);
		offsetFromGrid.x = horizontalOffset.x;
		offsetFromGrid.z = horizontalOffset.y;
		// Height is bounded relative to the grid by the station's minHeight and maxHeight; the Min
		// applied last wins if the bounds cross.
		offsetFromGrid.y = Mathf.Max(offsetFromGrid.y, _platingStation.minHeight);
		offsetFromGrid.y = Mathf.Min(offsetFromGrid.y, _platingStation.maxHeight);
		return position + offsetFromGrid;
	}

	protected override Vector3 TouchToPos(STTouch touch)
	{
		Plane foodSpawnPlane = _stationManager.station.GetFoodSpawnPlane();
		// The plane's normal is turned 90 degrees about the world x axis, and the plane is moved
		// through its point closest to the origin.
		foodSpawnPlane.SetNormalAndPosition(Quaternion.AngleAxis(90f, Vector3.right) * foodSpawnPlane.normal, foodSpawnPlane.ClosestPointOnPlane(Vector3.zero));
		float enter;
		Ray ray = touch.ToRay(_initTouchToFoodDelta);
		foodSpawnPlane.Raycast(ray, out enter);
		// Adds a z offset of 1.8 times the starting height, plus an interaction offset that grows
		// from zero to half of grabbingVerticalOffset over the touch's first second, since Lerp
		// clamps its factor at 1.
		return ray.GetPoint(enter) + new Vector3(0f, 0f, _startDragFoodY * 1.8f) + _stationManager.GetInteractionOffset() * Mathf.Lerp(0f, FoodManager.grabbingVerticalOffset * 0.5f, Time.time - touch.StartTime);
	}

	public void DraggingFoodStart(bool isFromTray)
	{
		if (_lineGui == null)
		{
			_lineGui = new LineGUI(_platingStation.lineGuiMaterial, null);
		}
		if (isFromTray)
		{
			_platingStation.platingTool.StartDraggingFromTray(_draggedFood, _touch);
			// Tray food gets no height-based z offset in TouchToPos; scene food keeps its starting
			// y.
			_startDragFoodY = 0f;
		}
		else
		{
			_startDragFoodY = _draggedFood.transform.position.y;
		}
		// Starts the smoothed line end at the nearest grid cell, so it does not sweep in from a
		// stale spot.
		_linePosEndSmooth = _foodGrid.FindClosestGridCellFromPosition(_draggedFood.transform.position).position;
		_platingDotTransform.localScale = Vector3.zero;
		_smoothDotAlpha = 0f;
		_platingDotMaterial.SetFloat(_alphaID, _smoothDotAlpha);
		_platingDotRenderer.enabled = true;
		_lastBouncedFood = null;
		_lastGridCell = null;
	}

	public void DraggingFoodUpdate()
	{
		if (_isTrayDrag)
		{
			_platingStation.platingTool.UpdateDraggingFromTray(_touch);
		}
		Vector3 position = _draggedFood.transform.position;
		if (selectionGui.IsEnabled())
		{
			selectionGui.SetPosition(position);
		}
		if (!_draggedFood.IsRotating() && !_touch.Tapped)
		{
			selectionGui.Appear();
		}
		else
		{
			selectionGui.Disappear();
		}
		// While the food's graphics lerp, the line and dot are left as they are.
		if (_draggedFood.IsLerpingGraphics())
		{
			return;
		}
		if (!_lineGui.IsEnabled())
		{
			_lineGui.EnableRenderer(enable: true, resetVertices: true);
		}
		Vector3 lineEndTarget = position;
		// Lowest vertex of the food; heightAboveBottom is its height above that point, added to the grounding
		// offset so the bottom, not the pivot, sits on the surface.
		Vector3 lowestVertex = _draggedFood.FindClosestVertexPositionFromPosition(_draggedFood.transform.position - new Vector3(0f, 10f));
		float heightAboveBottom = _draggedFood.transform.position.y - lowestVertex.y;
		Quaternion dotRotation = _platingDotInitRotation;
		// Looks straight down from 1 unit above the food, up to 10 units, for plated food to stack
		// on.
		if (Physics.SphereCast(position + new Vector3(0f, 1f), PlatingTool.SphereCastWidth, -Vector3.up, out var hitInfo, 10f, (int)_platingStation.platingFoodMask))
		{
			if (hitInfo.collider != null)
			{
				lineEndTarget = hitInfo.point;
				BounceHintItem(hitInfo.collider as MeshCollider);
				// Lifts the food to the hit surface's height above the grid plus 0.15.
				_groundingOffset = hitInfo.point.y - _foodGrid.gridTransform.position.y + 0.15f;
				Vector3 normal = hitInfo.normal;
				// Tilts the dot to lie on the hit surface; the zero-angle AngleAxis term is the
				// identity rotation.
				dotRotation = Quaternion.AngleAxis(0f, normal) * Quaternion.FromToRotation(Vector3.up, normal);
			}
		}
		else
		{
			// Nothing below: fall back to the grid cell nearest the food, projected to grid
			// height.
			Vector3 gridLevelPos = new Vector3(position.x, _foodGrid.transform.position.y, position.z);
			_closestFoodGridCell = _foodGrid.FindClosestGridCellFromPosition(gridLevelPos);
			if (_closestFoodGridCell != null)
			{
				lineEndTarget = _closestFoodGridCell.position;
				if (_closestFoodGridCell.index != _lastGridCellIndex)
				{
					SAEffect effect = null;
					// The sound follows the z change from the previous cell. Under 0.05 plays
					// flat, larger z plays descending and smaller z ascending. For example, z
					// going from 0.30 to 0.40 plays the descending effect.
					if (Mathf.Abs(_closestFoodGridCell.position.z - _lastGridCellPosition.z) < 0.05f)
					{
						effect = _audio.gridCellIndicationFlat;
					}
					else if (_closestFoodGridCell.position.z > _lastGridCellPosition.z)
					{
						effect = _audio.gridCellIndicationDesc;
					}
					else
					{
						effect = _audio.gridCellIndicationAsc;
					}
					if (_gridIndicationID > -1)
					{
						SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_gridIndicationID);
					}
					_gridIndicationID = AudioManager.PlayEffect(effect, _closestFoodGridCell.position).PlayID;
					_lastGridCellIndex = _closestFoodGridCell.index;
					_lastGridCellPosition = _closestFoodGridCell.position;
				}
			}
			else
			{
				lineEndTarget.y = _platingStation.spinningPlate.transform.position.y;
			}
			_groundingOffset = 0.15f;
			// Clearing these lets the same food bounce and the same cell play its removal sound
			// again on the next pass over it.
			_lastBouncedFood = null;
			_lastGridCell = null;
		}
		// Example: a surface 0.3 above the grid and a food 0.1 above its lowest vertex give a lift
		// of 0.3 + 0.15 + 0.1 = 0.55.
		_groundingOffset += heightAboveBottom;
		_linePosEndSmooth = Vector3.Lerp(_linePosEndSmooth, lineEndTarget, 14f * Time.deltaTime);
		// The offset wraps at 1 and is inverted when passed on, scrolling the texture along the
		// line.
		_lineGuiUvOffset = (_lineGuiUvOffset + Time.deltaTime * _platingStation.lineUvSpeed) % 1f;
		_lineGui.UpdateLine(position, _linePosEndSmooth, _lineGuiStartingWidth, _lineGuiEndingWidth, 1f - _lineGuiUvOffset);
		_platingDotTransform.position = _linePosEndSmooth;
		_platingDotTransform.rotation = Quaternion.Slerp(_platingDotTransform.rotation, dotRotation, 20f * Time.deltaTime);
		// Pulses the dot's scale by up to 0.04 on each axis around its initial scale.
		_platingDotTransform.localScale = Vector3.Lerp(_platingDotTransform.localScale, _platingDotInitScale + Vector3.one * Mathf.Sin(Time.time * 4f) * 0.04f, 14f * Time.deltaTime);
		float targetDotAlpha = 0.6f;
		Vector3 origin = _touch.ToRay().origin;
		Vector3 normalized = (_linePosEndSmooth - origin).normalized;
		Ray ray = new Ray(origin, normalized);
		// Casts from the touch ray's origin toward the dot. A hit at least 0.02 nearer than the
		// dot means something covers it, so the dot dims to 0.25 instead of 0.6.
		if (Physics.Raycast(ray, out var hitInfo2, 10f, _platingStation.platingFoodMask | _platingStation.draggedPlatingFoodMask))
		{
			float dotDistance = Vector3.Distance(origin, _linePosEndSmooth);
			if (hitInfo2.distance + 0.01f < dotDistance - 0.01f)
			{
				targetDotAlpha = 0.25f;
			}
		}
		_smoothDotAlpha = Mathf.Lerp(_smoothDotAlpha, targetDotAlpha, 10f * Time.deltaTime);
		_platingDotMaterial.SetFloat(_alphaID, _smoothDotAlpha);
	}

	public void DraggingFoodEnd()
	{
		// _lineGui exists only after a first DraggingFoodStart.
		if (_lineGui != null)
		{
			_lineGui.EnableRenderer(enable: false, resetVertices: true);
		}
		if (_touch != null)
		{
			if (_isTrayDrag)
			{
				_platingStation.platingTool.EndDraggingFromTray(_touch);
				_isTrayDrag = false;
			}
			_touch = null;
		}
		_platingDotRenderer.enabled = false;
		// selectionGui is set in GrabFood, so this expects a grab to have happened.
		selectionGui.Disappear();
	}

	/// <summary>
	/// Takes the collider found under the dragged food. The matching plated food bounces once until
	/// a different food or empty space is hovered, and every match is highlighted.
	/// </summary>
	public void BounceHintItem(MeshCollider meshCollider)
	{
		bool playStackIndication = false;
		bool playRemovalSound = false;
		int foodIndex = 0;
		for (int i = 0; i < _platingTool.platingFoodsOnPlate.Count; i++)
		{
			PlatingFood platingFood = _platingTool.platingFoodsOnPlate[i];
			if (platingFood != _lastBouncedFood && platingFood.meshCollider == meshCollider)
			{
				_lastBouncedFood = platingFood;
				platingFood.BounceHint();
				if (_touch != null)
				{
					playStackIndication = true;
					foodIndex = platingFood.stackIndex;
				}
			}
			if (platingFood.meshCollider != meshCollider)
			{
				continue;
			}
			platingFood.HighlightStacking();
			if (platingFood.foodGridCell == null)
			{
				continue;
			}
			// The dragged stack counts as at least one item, the dragged food itself.
			int draggedCount = Mathf.Max(_platingTool.GetDraggedChildStackCount(), 1);
			int count = platingFood.foodGridCell.platingFoodStack.Count;
			int combinedCount = count + draggedCount;
			if (combinedCount <= PlatingTool.MaxFoodInStack)
			{
				continue;
			}
			// Example, were MaxFoodInStack 5: a stack of 4 plus 2 dragged gives 6, so only entry 0
			// is marked for removal.
			int removalCount = Mathf.Max(combinedCount - PlatingTool.MaxFoodInStack, 1);
			for (int j = 0; j < removalCount && j < count; j++)
			{
				platingFood.foodGridCell.platingFoodStack[j].HighlightRemoval();
			}
			// The removal sound plays only when the over-full cell differs from the last one.
			if (_lastGridCell != platingFood.foodGridCell)
			{
				_lastGridCell = platingFood.foodGridCell;
				playRemovalSound = true;
			}
		}
		// Sounds are played once after the loop, at the dragger's position, however many foods
		// matched.
		if (playStackIndication)
		{
			_platingTool.PlayStackIndicationSound(foodIndex, base.transform.position);
		}
		if (playRemovalSound)
		{
			_platingTool.PlayStackRemovalSound(base.transform.position);
		}
	}
}
