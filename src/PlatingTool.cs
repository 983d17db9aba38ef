/*
 * Routes the plating station's touches between dragging and rotating food, spinning the plate,
 * switching plates and accessory boxes, and places released food into the cells of a food grid.
 * `platingFoodsOnPlate` and the grid's cell stacks are the shared state. Placement casts down onto
 * food already on the plate and stacks the new food on what it hits, or falls back to a grid cell
 * that has room. Lifting a food takes it and the foods stacked on it out of the grid;
 * `SetPlatingFoodTargetPosition` or `PutDraggedStackBack` later puts them back and clears the
 * dragged-stack fields. `Init` must resolve the layers and `LateSetup` must wire the station
 * references before any touch arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatingTool : Tool
{
	/// <summary>
	/// Layer names, resolved to layer indices in `Init`; stacked foods are moved to the dragged
	/// layer while lifted and back to this one when placed.
	/// </summary>
	public static string PlatingFoodLayerName = "PlatingFood";
	public static string DraggedPlatingFoodLayerName = "DraggedPlatingFood";
	public static string PlatingFoodOnPhotoName = "PlatingFoodOnPhoto";
	/// <summary>
	/// Filled from `PlatingFoodOnPhotoName` in `Init`; zero until then.
	/// </summary>
	public static int PlatingFoodOnPhotoLayer;
	public static int PlatingFoodLayer;
	/// <summary>
	/// Radius of the downward sphere casts that look for food to stack onto; the upward cast for a
	/// food's own underside uses half of it.
	/// </summary>
	public static float SphereCastWidth = 0.02f;
	public static float SphereCastWidthStickers = 0.06f;
	public static float FoodAndStickerRenderOffset = 0.2f;
	public static float MinVertical;
	/// <summary>
	/// Limits read in this class: `MaxFoodInStack` by `CanBePlacedInCell`, `MaxFoodOnPlate` by
	/// `SelectedLateTick`, and `MaxStackHeight` as a world-space y limit for a cast hit in
	/// `SetPlatingFoodTargetPosition`.
	/// </summary>
	public static int MaxAccessoriesOnFood = 10;
	public static int MaxAccessoriesOnPlate = 50;
	public static int MaxFoodInStack = 5;
	public static int MaxFoodOnPlate = 50;
	public static float MaxStackHeight = 1.1f;

	[Header("References")]
	private StationManager _stationManager;
	private PlatingStation _platingStation;
	private FoodDraggerController _foodDraggerController;
	private PlatingFoodAccessoryManager _accessoryManager;
	private SpinningPlate _spinningPlate;
	private PlateSwitching _plateSwitching;
	private FoodGrid _mainFoodGrid;
	private Meal _meal;
	private RotationGUI _rotationGui;
	private AnimationCurveHub.Plating _curves;
	private AudioHubRestaurant.Presentation _audio;

	[Header("Vars")]
	private bool _isDraggingFoodOnPlate = false;
	private bool _isRotatingFood = false;
	private bool _isTouchingPlate = false;
	/// <summary>
	/// Foods carried along with a lifted food, captured by `LiftPlatingFood`. Null when none are
	/// carried, and set back to null once `SetPlatingFoodTargetPosition` or `PutDraggedStackBack`
	/// has put them back.
	/// </summary>
	[System.NonSerialized] private PlatingFood[] _draggedChildStack;
	/// <summary>
	/// Food moved by the first finger; cleared when that finger lifts or `EndDraggingFromTray`
	/// runs.
	/// </summary>
	[System.NonSerialized] private PlatingFood _draggedPlatingFood;
	[System.NonSerialized] private PlatingFoodDragger _dragger;
	/// <summary>
	/// The first touch drags the food, and a second touch that starts during the drag rotates it.
	/// </summary>
	private STTouch _firstFoodTouch;
	private STTouch _secondaryFoodTouch;
	/// <summary>
	/// Foods taking part in the station, read by `ReleaseFoodDraggers` and as a fallback in
	/// `GetFoodBoundsForCamera`.
	/// </summary>
	[System.NonSerialized] public List<PlatingFood> platingFoodsInStation = new List<PlatingFood>();
	/// <summary>
	/// Foods on the plate. `AddToPlate` moves a food to the end, so index 0 is the food that has
	/// gone longest without being re-added; `SelectedLateTick` trims from there.
	/// </summary>
	[System.NonSerialized] public List<PlatingFood> platingFoodsOnPlate = new List<PlatingFood>();
	/// <summary>
	/// Snapshot of the lifted food's connected foods, placed again one by one in
	/// `PutDraggedStackBack`.
	/// </summary>
	private List<PlatingFood> _draggedConnected = new List<PlatingFood>();
	/// <summary>
	/// Index of the accessory box under the current touch, or -1 when no box touch is active.
	/// </summary>
	private int _touchBoxID = -1;
	/// <summary>
	/// Starts at -1 so the first `GetPrePlacementCollider` call advances it to index 0.
	/// </summary>
	private int _currentPrePlacementColliderIndex = -1;
	private SelectionGUI _lastSelectionGuiUsed;
	private Transform _draggedParentTransform;
	/// <summary>
	/// Frame number of the last add or removal, read by `CanAddFoodToPlate` to hold back another
	/// add for a few frames.
	/// </summary>
	private int _addedOrRemovedFoodAtFrame = 0;
	public static FoodRotationStyle RotationStyle = FoodRotationStyle.Style2;
	public enum FoodRotationStyle { Style1, Style2 }

	public override void Init()
	{
		base.Init();
		// `LayerMask.NameToLayer` returns -1 for a name that has no layer defined.
		PlatingFoodLayer = LayerMask.NameToLayer(PlatingFoodLayerName);
		PlatingFoodOnPhotoLayer = LayerMask.NameToLayer(PlatingFoodOnPhotoName);
	}

	/// <summary>
	/// Pulls every collaborator from `Game.Instance` and the plate presentation station, so the
	/// station must already exist. `_foodManager` is not declared here, so it is inherited from
	/// `Tool`.
	/// </summary>
	public override void LateSetup()
	{
		base.LateSetup();
		_foodManager = Game.Instance.foodManager;
		_stationManager	= Game.Instance.stationManager;
		_platingStation	= _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
		_foodDraggerController = Game.Instance.foodDraggerController;
		_accessoryManager = _platingStation.accessoryManager;
		_spinningPlate = _platingStation.spinningPlate;
		_plateSwitching = _platingStation.plateSwitching;
		_mainFoodGrid = _platingStation.mainFoodGrid;
		_meal = _platingStation.meal;
		_rotationGui = _platingStation.rotationGui;
		_curves = Game.Instance.animationCurveHub.plating;
		_audio = AudioHub.restaurant.presentation;
		// Registers this tool on the station, then listens for station changes so the plate foods
		// render only while this station is active.
		_platingStation.platingTool = this;
		_stationManager.onStationSelect += OnStationSelect;
	}

	/// <summary>
	/// Starts rendering the plate foods when the plate presentation station is selected and stops
	/// it for any other station.
	/// </summary>
	private void OnStationSelect()
	{
		if (_stationManager.station.type == StationType.PlatePresentation) {
			for (int i = 0; i < platingFoodsOnPlate.Count; i++) {
				PlatingFood food = platingFoodsOnPlate[i];
				food.StartRendering();
			}
		}
		else {
			for (int i = 0; i < platingFoodsOnPlate.Count; i++) {
				PlatingFood food = platingFoodsOnPlate[i];
				food.EndRendering();
			}
		}
	}

	/// <summary>
	/// Makes sure a plate is present. Accessory boxes open here only when food is already on the
	/// plate; `AddFoodToPlate` and `SetThrownInPosition` open them for the first food.
	/// </summary>
	public override void Select()
	{
		base.Select();
		if (!_plateSwitching.HasCurrentPlate()) {
			_plateSwitching.SwitchPlate();
		}
		if (!_accessoryManager.HasOpenedBoxes() && platingFoodsOnPlate.Count > 0) {
			_accessoryManager.OpenBoxes();
		}
	}

	public override void Deselect()
	{
		base.Deselect();
		// `_foodManager` is still unassigned before `LateSetup`, so nothing is released in that
		// case.
		if (_foodManager == null) return;
		if (_spinningPlate != null) _spinningPlate.ForceTouchRelease();
		if (_plateSwitching != null) _plateSwitching.ForceTouchRelease();
	}

	public Transform GetShadowPlane()
	{
		return _spinningPlate.foodParent;
	}

	/// <summary>
	/// Removes the food before adding it so it appears in the list only once and always ends up at
	/// the end.
	/// </summary>
	private void AddToPlate(PlatingFood platingFood)
	{
		if (platingFoodsOnPlate.Contains(platingFood)) {
			platingFoodsOnPlate.Remove(platingFood);
		}
		platingFoodsOnPlate.Add(platingFood);
	}

	/// <summary>
	/// Claims a touch when it hits plate food, when a food drag is already running, or when it
	/// lands on the plate, the plate stack or a box, or a sticker is being dragged.
	/// </summary>
	public override bool IsInterestedInReceivingTouchFromStation(STTouch touch)
	{
		if (touch == null) return false;
		if (IsTouchingPlatingFood(touch)) return true;
		else if (_isDraggingFoodOnPlate) return true;
		else {
			if (_spinningPlate.IsTouchingPlate(touch)) return true;
			if (_plateSwitching.IsTouchingPlateStack(touch)) return true;
			if (_accessoryManager.IsTouchingBox(touch)) return true;
			if (_accessoryManager.IsDraggingSticker()) return true;
		}
		return false;
	}

	/// <summary>
	/// Dispatches a new touch. During a food drag it becomes the rotation touch. Otherwise it may
	/// start an accessory drag, pick up plate food, or go to the plate stack, the spinning plate or
	/// a box, tried in that order.
	/// </summary>
	public override void OnTouchStart(STTouch touch)
	{
		if (touch == null) return;
		base.OnTouchStart(touch);
		// A third finger is ignored while a food is both dragged and rotated.
		if (_isDraggingFoodOnPlate && _isRotatingFood) return;
		// An accessory drag gets first claim on the touch, but only when no food is being dragged.
		if (!_isDraggingFoodOnPlate && _accessoryManager.TryStartDragTouch(touch)) return;
		// Clears a drag flag that is left over after the dragged food has gone.
		if (_draggedPlatingFood == null) _isDraggingFoodOnPlate = false;
		if (_isDraggingFoodOnPlate) {
			_isRotatingFood = true;
			_secondaryFoodTouch = touch;
			_rotationGui.SetFoodPosition(_draggedPlatingFood.transform.position);
			_draggedPlatingFood.TouchRotateStart(touch);
			_rotationGui.Appear();
			if (_draggedPlatingFood.HasConnectedFoods()) {
				for (int i = 0; i < _draggedPlatingFood.connectedFoods.Count; i++) {
					PlatingFood connectedFood = _draggedPlatingFood.connectedFoods[i];
					connectedFood.HoverStart(_draggedPlatingFood);
				}
			}
		}
		else {
			PlatingFood platingFood = TouchToPlatingFood(touch);
			if (platingFood != null) {
				_firstFoodTouch = touch;
				_foodDraggerController.StartFoodDraggingFromElsewhere(platingFood.foodInstance, touch);
				_draggedPlatingFood = platingFood;
				_dragger = platingFood.dragger as PlatingFoodDragger;
				_dragger.DraggingFoodStart(false);
				_isDraggingFoodOnPlate = true;
				Vector3 position = platingFood.transform.position;
				// The last argument is true when the food sits left of its cell centre on x, which
				// sets the bounce direction. The stack bounces before the food is lifted out of
				// it.
				BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, platingFood.foodGridCell, position.x < platingFood.foodGridCell.position.x);
				// Lifts the food with its stack connections, so the foods resting on it come
				// along.
				LiftPlatingFood(platingFood, true);
				_rotationGui.AppearRotationButton();
			}
			else {
				// The plate stack is tested before the spinning plate, so a touch over both goes
				// to plate switching.
				if (_plateSwitching.IsTouchingPlateStack(touch)) {
					_plateSwitching.OnTouchStart(touch);
					return;
				}
				else if (_spinningPlate.IsTouchingPlate(touch)) {
					_isTouchingPlate = true;
					_spinningPlate.OnTouchStart(touch);
					return;
				}
			}
		}
		// A box touch starts only when neither food nor an accessory is being dragged.
		if (!_isDraggingFoodOnPlate && !_accessoryManager.IsDraggingAccessory()) {
			int boxID = _accessoryManager.IsTouchingBoxID(touch);
			if (boxID > -1) {
				_touchBoxID = boxID;
				_accessoryManager.OnTouchBoxStart(touch, _touchBoxID);
				return;
			}
		}
	}

	/// <summary>
	/// Forwards a touch update to the food rotation, the spinning plate, plate switching and the
	/// active box, each matched by touch identity.
	/// </summary>
	public override void OnTouchUpdate(STTouch touch)
	{
		base.OnTouchUpdate(touch);
		if (_isDraggingFoodOnPlate) {
			// The rotation button is hidden once the dragged food or its transform is gone.
			if (_draggedPlatingFood == null || _draggedPlatingFood.transform == null) {
				_rotationGui.DisappearRotationButton();
			}
			if (_isRotatingFood) {
				if (_draggedPlatingFood != null && _draggedPlatingFood.transform != null) {
					// The rotation is advanced only on the first touch's update and reads the
					// second touch's position, so the rotation follows the second finger.
					if (touch == _firstFoodTouch) {
						_draggedPlatingFood.TouchRotateUpdate(_secondaryFoodTouch);
						_rotationGui.SetTouchPosition(_secondaryFoodTouch);
					}
					if (_draggedPlatingFood.HasConnectedFoods()) {
						for (int i = 0; i < _draggedPlatingFood.connectedFoods.Count; i++) {
							PlatingFood connectedFood = _draggedPlatingFood.connectedFoods[i];
							connectedFood.HoverUpdate(_draggedPlatingFood);
						}
					}
				}
				else {
					_rotationGui.Disappear(true);
				}
			}
		}
		if (_spinningPlate.IsSameTouch(touch)) {
			_spinningPlate.OnTouchUpdate(touch);
		}
		if (_plateSwitching.IsSameTouch(touch)) {
			_plateSwitching.OnTouchUpdate(touch);
		}
		if (_touchBoxID > -1) {
			_accessoryManager.OnTouchBoxUpdate(touch, _touchBoxID);
		}
		// Called for every touch; the accessory manager decides whether the touch is its own.
		_accessoryManager.TryUpdateDragTouch(touch);
	}

	/// <summary>
	/// Lifting either finger ends the rotation. Lifting the first finger also ends the food drag.
	/// The plate, plate switching, box and accessory drag then each get the end of their own touch.
	/// </summary>
	public override void OnTouchEnd(STTouch touch)
	{
		base.OnTouchEnd(touch);
		if (_isRotatingFood) {
			if (_draggedPlatingFood != null) {
				_draggedPlatingFood.TouchRotateEnd(touch);
				// Passes true only when the finger that lifted is the rotation finger.
				_rotationGui.Disappear(touch == _secondaryFoodTouch);
				if (_draggedPlatingFood.HasConnectedFoods()) {
					for (int i = 0; i < _draggedPlatingFood.connectedFoods.Count; i++) {
						PlatingFood connectedFood = _draggedPlatingFood.connectedFoods[i];
						connectedFood.HoverEnd(_draggedPlatingFood);
					}
				}
			}
			_secondaryFoodTouch = null;
			_isRotatingFood = false;
		}
		if (_isDraggingFoodOnPlate && touch == _firstFoodTouch) {
			_firstFoodTouch = null;
			_draggedPlatingFood = null;
			_dragger = null;
			_isDraggingFoodOnPlate = false;
			_rotationGui.DisappearRotationButton();
		}
		if (_spinningPlate.IsSameTouch(touch)) {
			_spinningPlate.OnTouchEnd(touch);
			_isTouchingPlate = false;
			// Releasing the spinning plate bounces every stack with a fixed density of 0.5.
			BounceAll(0.5f);
		}
		if (_plateSwitching.IsSameTouch(touch)) {
			_plateSwitching.OnTouchEnd(touch);
		}
		if (_touchBoxID > -1) {
			_accessoryManager.OnTouchBoxEnd(touch, _touchBoxID);
			_touchBoxID = -1;
		}
		_accessoryManager.TryEndDragTouch(touch);
	}

	public bool IsDraggingStack()
	{
		return _draggedChildStack != null && _draggedChildStack.Length > 0;
	}

	/// <summary>
	/// Matches by reference against the foods carried with the current lift; false when no stack is
	/// carried.
	/// </summary>
	public bool IsPartOfDraggingStack(PlatingFood platingFood)
	{
		if (_draggedChildStack == null || _draggedChildStack.Length == 0) return false;
		for (int i = 0; i < _draggedChildStack.Length; i++) {
			if (_draggedChildStack[i] == platingFood) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Sends the bottom food of a cell to the tray when the cell is over its limit or
	/// `forceRemoval` is set. The foods resting directly on that bottom food are detached and
	/// moved, with their own children, to the closest free cells. Example with `MaxFoodInStack` 5:
	/// five foods stay, and a sixth makes the bottom one leave.
	/// </summary>
	public void TryPassBottomInStackToTray(FoodGridCell foodCell, bool forceRemoval = false)
	{
		int numberInStack = foodCell.platingFoodStack.Count;
		if (!forceRemoval && numberInStack > 0 && CanBePlacedInCell(foodCell)) {
			return;
		}
		PlatingFood platingFood = foodCell.GetStackBottom();
		if (platingFood == null || platingFood.meshCollider == null) return;
		// Colliders are turned off while foods move, which keeps them out of the physics casts
		// until they are turned back on below.
		platingFood.meshCollider.enabled = false;
		Transform parentBeforeDrag = platingFood.GetParent();
		List<PlatingFood> stackAbove = new List<PlatingFood>();
		for (int i = 0; i < foodCell.platingFoodStack.Count; i++) {
			PlatingFood f = foodCell.platingFoodStack[i];
			if (f == null || f.meshCollider == null) continue;
			f.meshCollider.enabled = false;
			// Only foods parented directly to the bottom food's parenting transform are detached;
			// foods higher up stay parented to them and move with them.
			if (f != platingFood && f.HasParent(platingFood.parentingTransform)) {
				f.RemoveParent();
				f.RemoveFoodConnection(platingFood);
				f.stackedOntoFood = null;
				stackAbove.Add(f);
			}
		}
		foodCell.RemoveFromStack(platingFood);
		platingFoodsOnPlate.Remove(platingFood);
		_foodManager.PassFoodToTray(platingFood, TrayPlateType.Temporal);
		// The clone is taken before the foods above are moved, so it still holds them and their
		// colliders are turned back on at the end.
		List<PlatingFood> draggedByPlayer = foodCell.CloneStack(false);
		
		if (stackAbove.Count > 0) {
			for (int i = 0; i < stackAbove.Count; i++) {
				PlatingFood platingAbove = stackAbove[i];
				Vector3 platingAbovePosition = platingAbove.transform.position;
				// Finds the food's lowest point by searching for the vertex closest to a spot 10
				// units below. Example: pivot at y 0.5 and lowest vertex at 0.38 give 0.12, which
				// is added above the new cell's local position.
				Vector3 platingAboveCloseiVertexPosition = platingAbove.FindClosestVertexPositionFromPosition(platingAbove.transform.position - new Vector3(0, 10));
				float platingAboveDistanceAtY = platingAbove.transform.position.y - platingAboveCloseiVertexPosition.y;
				Vector3 newLocalFoodPosition = Vector3.zero;
				platingAbove.SetRealParent(_spinningPlate.foodParent);
				// The children are taken out of the grid first so the parent can be re-added ahead
				// of them. Each child's `stackIndex` is then the top slot after its add, e.g. 1
				// and 2 above a parent at 0.
				PlatingFood[] childFoods = _mainFoodGrid.GetChildCellStack(platingAbove, platingAbove.foodGridCell.index);
				if (childFoods != null) {
					for (int j = 0; j < childFoods.Length; j++) {
						PlatingFood childFood = childFoods[j];
						_mainFoodGrid.RemoveFromCellStack(childFood, childFood.foodGridCell.index);
					}
				}
				_mainFoodGrid.RemoveFromCellStack(platingAbove, platingAbove.foodGridCell.index);
				FoodGridCell bestGridCell = _mainFoodGrid.EvaluateClosestFreeCell(platingAbove);
				platingAbove.foodGridCell = bestGridCell;
				_mainFoodGrid.AddToCellStack(platingAbove, bestGridCell.index);
				if (childFoods != null) {
					for (int j = 0; j < childFoods.Length; j++) {
						PlatingFood childFood = childFoods[j];
						_mainFoodGrid.RemoveFromCellStack(childFood, childFood.foodGridCell.index);
						_mainFoodGrid.AddToCellStack(childFood, bestGridCell.index);
						childFoods[j].foodGridCell = bestGridCell;
						childFoods[j].stackIndex = childFoods[j].foodGridCell.platingFoodStack.Count - 1;
					}
				}
				newLocalFoodPosition = bestGridCell.localPosition + new Vector3(0, platingAboveDistanceAtY);
				// The target is first set to the food's current local position so the animation
				// starts from where the food is.
				platingAbove.SetTargetPosition(_spinningPlate.foodParent.InverseTransformPoint(platingAbove.transform.position));
				platingAbove.StartAnimateTargetPosition(newLocalFoodPosition);
				platingAbove.BounceImpact(platingAbove.foodInstance.blueprint.foodBehaviourSettings.density, 1f, false);
				JumpUpCellStack(bestGridCell);
			}
		}
		for (int i = 0; i < draggedByPlayer.Count; i++) {
			if (draggedByPlayer[i].meshCollider != null) draggedByPlayer[i].meshCollider.enabled = true;
		}
		draggedByPlayer = null;
		_mainFoodGrid.CleanNullAll();
		// Stamping the frame makes `CanAddFoodToPlate` return false for the next few frames.
		_addedOrRemovedFoodAtFrame = Time.frameCount;
		_foodManager.SetLastPlateSpawnTimeToNow();
	}

	/// <summary>
	/// Drops one food from a carried stack of two or more. The other foods parented to it are
	/// detached, and their current world position becomes their new start position, so
	/// `PutDraggedStackBack` puts them down where they are now. The connected-foods snapshot is
	/// taken again from the dropped food.
	/// </summary>
	public void RemoveFromDraggedStack(PlatingFood platingFood)
	{
		if (_draggedChildStack == null || _draggedChildStack.Length < 2) return;
		_draggedConnected = platingFood.GetConnectedFoodsClone();
		List<PlatingFood> stayingAtGround = new List<PlatingFood>();
		for (int i = 0; i < _draggedChildStack.Length; i++) {
			PlatingFood f = _draggedChildStack[i];
			if (f != platingFood) {
				if (f.HasParent(platingFood.parentingTransform)) f.RemoveParent();
				f.stackedOntoFood = null;
				f.positionOnStartDrag = f.transform.position;
				stayingAtGround.Add(f);
			}
		}
		_draggedChildStack = stayingAtGround.ToArray();
	}

	public int GetDraggedChildStackCount()
	{
		if (_draggedChildStack == null) return 0;
		return _draggedChildStack.Length;
	}

	/// <summary>
	/// Puts each connected food down again. A sphere cast falls from 1 unit above its start
	/// position; if it hits food, the food stacks onto the food it hit, and otherwise it goes to
	/// the closest free cell. Its children join the same cell after it. Every carried food is then
	/// returned to the normal layer and to the plate list.
	/// </summary>
	public void PutDraggedStackBack()
	{
		if (_draggedChildStack == null) return;
		if (_draggedConnected != null) {
			for (int i = 0; i < _draggedConnected.Count; i++) {
				PlatingFood platingFood = _draggedConnected[i];
				Vector3 newGlobalFoodPosition = platingFood.positionOnStartDrag;
				Vector3 platingVertex = platingFood.FindClosestVertexPositionFromPosition(platingFood.transform.position - new Vector3(0, 10));
				float distanceToFloorAtY = platingFood.transform.position.y - platingVertex.y;
				Vector3 newLocalFoodPosition = Vector3.zero;
				Transform parentStack = null;
				// `GetComponentsInChildren` includes the component on the food itself, so the loop
				// below skips it.
				PlatingFood[] childFoods = platingFood.GetComponentsInChildren<PlatingFood>();
				RaycastHit hit;
				if (Physics.SphereCast(newGlobalFoodPosition + new Vector3(0, 1), SphereCastWidth, Vector3.down, out hit, 10f, _platingStation.platingFoodMask)) {
					// Stored in the hit object's local space, raised by the food's own
					// pivot-to-underside distance.
					newLocalFoodPosition = hit.transform.InverseTransformPoint(hit.point + new Vector3(0, distanceToFloorAtY));
					PlatingFood platingFoodHitted = hit.collider.GetComponent<PlatingFood>();
					parentStack = platingFoodHitted.parentingTransform;
					platingFoodHitted.AddFoodConnection(platingFood);
					platingFood.foodGridCell = platingFoodHitted.foodGridCell;
					platingFood.stackedOntoFood = platingFoodHitted;
					_mainFoodGrid.AddToCellStack(platingFood, platingFoodHitted.foodGridCell.index);
					platingFood.meshCollider.enabled = true;
					BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, platingFood.foodGridCell);
				}
				else {
					parentStack = _spinningPlate.foodParent;
					FoodGridCell closestGridCell = _mainFoodGrid.EvaluateClosestFreeCell(platingFood);
					platingFood.foodGridCell = closestGridCell;
					_mainFoodGrid.AddToCellStack(platingFood, closestGridCell.index);
					newLocalFoodPosition = closestGridCell.localPosition + new Vector3(0, distanceToFloorAtY);
				}
				if (childFoods != null) {
					for (int j = 0; j < childFoods.Length; j++) {
						PlatingFood childFood = childFoods[j];
						if (childFood != platingFood) {
							_mainFoodGrid.AddToCellStack(childFood, platingFood.foodGridCell.index);
							childFood.foodGridCell = platingFood.foodGridCell;
							childFood.stackIndex = childFood.foodGridCell.platingFoodStack.Count - 1;
							// Returns the child from the dragged layer that `LiftPlatingFood` set.
							childFood.gameObject.layer = LayerMask.NameToLayer(PlatingFoodLayerName);
						}
					}
				}
				Vector3 inverseMatrixValue = newLocalFoodPosition;
				platingFood.SetRealParent(parentStack);
				// The target starts at the current local position under the new parent, so the
				// food animates from where it is into place.
				platingFood.SetTargetPosition(parentStack.InverseTransformPoint(platingFood.transform.position));
				platingFood.StartAnimateTargetPosition(inverseMatrixValue);
				platingFood.BounceImpact(platingFood.foodInstance.blueprint.foodBehaviourSettings.density, 1f, false);
			}
		}
		for (int i = 0; i < _draggedChildStack.Length; i++) {
			PlatingFood platingFood = _draggedChildStack[i];
			platingFood.gameObject.layer = LayerMask.NameToLayer(PlatingFoodLayerName);
			if (!platingFoodsOnPlate.Contains(platingFood)) {
				AddToPlate(platingFood);
			}
		}
		_foodManager.SetLastPlateSpawnTimeToNow();
		_mainFoodGrid.CleanNullAll();
		// Reads the first connected food's cell, so the snapshot must hold at least one food here.
		JumpUpCellStack(_draggedConnected[0].foodGridCell);
		_draggedConnected = null;
		_draggedChildStack = null;
	}

	/// <summary>
	/// Takes a food off the plate: it is detached from its parent, removed from its grid cell and
	/// the plate list, and its link to the food beneath is broken. With `checkForStackConnections`,
	/// the foods above it are recorded to be carried along.
	/// </summary>
	public void LiftPlatingFood(PlatingFood platingFood, bool checkForStackConnections = true)
	{
		_draggedParentTransform = platingFood.GetParent();
		platingFood.RemoveParent();
		if (platingFood.foodGridCell != null ) {
			if (checkForStackConnections) {
				_draggedConnected = platingFood.GetConnectedFoodsClone();
				_draggedChildStack = _mainFoodGrid.GetChildCellStack(platingFood, platingFood.foodGridCell.index);
				// A carried stack is kept only when `GetChildCellStack` returns more than one
				// entry. Each entry moves to the dragged layer, leaves the grid, takes its array
				// position as `stackIndex` and records where it started.
				if (_draggedChildStack != null && _draggedChildStack.Length > 1) {
					for (int i = 0; i < _draggedChildStack.Length; i++) {
						PlatingFood food = _draggedChildStack[i];
						food.gameObject.layer = LayerMask.NameToLayer(DraggedPlatingFoodLayerName);
						_mainFoodGrid.RemoveFromCellStack(food, food.foodGridCell.index);
						food.stackIndex = i;
						food.positionOnStartDrag = food.transform.position;
					}
				}
				else {
					_draggedChildStack = null;
				}
			}
			_mainFoodGrid.RemoveFromCellStack(platingFood, platingFood.foodGridCell.index);
		}
		if (platingFood.stackedOntoFood != null) {
			platingFood.stackedOntoFood.RemoveFoodConnection(platingFood);
			platingFood.stackedOntoFood = null;
		}
		platingFoodsOnPlate.Remove(platingFood);
		_addedOrRemovedFoodAtFrame = Time.frameCount;
		_foodManager.SetLastPlateSpawnTimeToNow();
	}

	/// <summary>
	/// True for any hit on the plating food mask within 100 units; no cast is made while the plate
	/// is empty.
	/// </summary>
	private bool IsTouchingPlatingFood(STTouch touch)
	{
		if (platingFoodsOnPlate.Count > 0) {
			Ray ray = touch.ToRay();
			return Physics.Raycast(ray, 100f, _platingStation.platingFoodMask);
		}
		return false;
	}

	public bool Raycast(Ray ray, out RaycastHit raycastHit)
	{
		if (platingFoodsOnPlate.Count > 0) {
			return Physics.Raycast(ray, out raycastHit, 100f, _platingStation.platingFoodMask);
		}
		// With no plate food the out hit is left at its default and false is returned.
		raycastHit = new RaycastHit();
		return false;
	}

	/// <summary>
	/// Maps the hit collider back to a plate food by comparing mesh colliders. A hit on a collider
	/// that belongs to no plate food gives null.
	/// </summary>
	private PlatingFood TouchToPlatingFood(STTouch touch)
	{
		if (platingFoodsOnPlate.Count > 0) {
			Ray ray = touch.ToRay();
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 100f, _platingStation.platingFoodMask)) {
				for (int i = 0; i < platingFoodsOnPlate.Count; i++) {
					PlatingFood platingFood = platingFoodsOnPlate[i];
					if (platingFood.meshCollider == hit.collider) {
						return platingFood;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// After a selection GUI has been handed out, each tick resets the accessory manager and moves
	/// the rotation GUI to that selection GUI.
	/// </summary>
	public override void SelectedTick()
	{
		if (_lastSelectionGuiUsed != null) {
			_accessoryManager.Reset();
			_rotationGui.SetFoodPosition(_lastSelectionGuiUsed.transform.position);
		}
	}

	/// <summary>
	/// Over `MaxFoodOnPlate`, the bottom of the cell that holds the oldest-listed food is removed,
	/// one per tick. Example: 51 foods become 50 in this tick, and the next tick checks the cells
	/// normally. Otherwise every non-empty cell is checked for overflow.
	/// </summary>
	public override void SelectedLateTick()
	{
		if (platingFoodsOnPlate.Count > 0) {
			if (platingFoodsOnPlate.Count > MaxFoodOnPlate) {
				TryPassBottomInStackToTray(platingFoodsOnPlate[0].foodGridCell, true);
			}
			else {
				for (int i = 0; i < _mainFoodGrid.gridCells.Length; i++) {
					FoodGridCell foodCell = _mainFoodGrid.gridCells[i];
					int numberInStack = foodCell.platingFoodStack.Count;
					if (numberInStack > 0) {
						TryPassBottomInStackToTray(foodCell);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removing the food first makes placement treat it as new, so `SetThrownInPosition` adds it to
	/// the grid. The `Contains` check then keeps it from being added twice when that path has
	/// already listed it.
	/// </summary>
	public void AddFoodToPlate(PlatingFood platingFood)
	{
		if (platingFoodsOnPlate.Contains(platingFood)) {
			platingFoodsOnPlate.Remove(platingFood);
		}
		SetPlatingFoodTargetPosition(platingFood);
		if (!platingFoodsOnPlate.Contains(platingFood)) {
			AddToPlate(platingFood);
		}
		_addedOrRemovedFoodAtFrame = Time.frameCount;
		_foodManager.SetLastPlateSpawnTimeToNow();
		Game.Instance.foodAudioController.PlayCollisionEffect(platingFood.foodInstance, System.DateTime.Now, 1f, 0.2f);
		if (!_accessoryManager.HasOpenedBoxes()) {
			_accessoryManager.OpenBoxes();
		}
	}
	
	/// <summary>
	/// A cell is full only when it holds more than `MaxFoodInStack` foods; with the limit at 5, a
	/// cell with 5 foods still accepts one more and a cell with 6 does not.
	/// </summary>
	private bool CanBePlacedInCell(FoodGridCell cell)
	{
		if (cell.platingFoodStack.Count > MaxFoodInStack) return false;
		return true;
	}

	/// <summary>
	/// Chooses the parent and local target position for a released food and registers it in a grid
	/// cell. A downward sphere cast looks for food to stack onto, first at the food's position and
	/// then at a cell that has room. A hit that is too high sends the food to the closest free
	/// cell, and no hit at all places it directly in the chosen cell. Foods carried with it join
	/// the same cell.
	/// </summary>
	private void SetPlatingFoodTargetPosition(PlatingFood platingFood)
	{
		// This can mean it was thrown from the hand and has just started plating, if so ------------------------------------------------
		if (Time.time - platingFood.timeCreated < 0.3f) {
			// When no placement cell is found, the thrown path returns false and the general
			// placement below runs instead.
			if (SetThrownInPosition(platingFood)) return;
		}
		Vector3 newGlobalFoodPosition = platingFood.transform.position;
		// Here the vertex search looks 1 unit down; the other callers use 10.
		Vector3 platingVertex = platingFood.FindClosestVertexPositionFromPosition(platingFood.transform.position - new Vector3(0, 1));
		Transform parentStack = null;
		Vector3 newLocalFoodPosition = Vector3.zero;
		float distanceAtY = newGlobalFoodPosition.y - platingVertex.y;
		RaycastHit hit;
		bool foundFloorFood = Physics.SphereCast(newGlobalFoodPosition + new Vector3(0, 1), SphereCastWidth, Vector3.down, out hit, 100f, _platingStation.platingFoodMask);
		if (!foundFloorFood) {
			// Not found food below, so evaluate cell or find empty one, and check for food there
			FoodGridCell initialPlacementGridCell = _mainFoodGrid.FindClosestGridCellFromPosition(newGlobalFoodPosition);
			if (!CanBePlacedInCell(initialPlacementGridCell)) {
				// A full closest cell is replaced by one from the grid's reverse placement order,
				// and the cast is repeated from that cell's position.
				initialPlacementGridCell = _mainFoodGrid.EvaluatePlacementCell(platingFood, FoodGrid.PlacementOrderType.PlacementArrayReverse);
			}
			foundFloorFood = Physics.SphereCast(initialPlacementGridCell.position + new Vector3(0, 1), SphereCastWidth, Vector3.down, out hit, 100f, _platingStation.platingFoodMask);
		}
		if (foundFloorFood) {

			// The hit is compared to `MaxStackHeight` as a world-space y, not as a height above
			// the plate.
			if (hit.point.y >= MaxStackHeight) {
				FoodGridCell closestGridCell = _mainFoodGrid.EvaluateClosestFreeCell(platingFood);
				platingFood.foodGridCell = closestGridCell;
				if (closestGridCell.platingFoodStack.Count > 0) {
					PlatingFood stackTop = closestGridCell.GetStackTop();
					parentStack = stackTop.parentingTransform;
					stackTop.AddFoodConnection(platingFood);
					platingFood.stackedOntoFood = stackTop;
					newLocalFoodPosition = stackTop.transform.InverseTransformPoint(stackTop.FindClosestVertexPositionFromPosition(closestGridCell.position + new Vector3(0, 1)) + new Vector3(0, distanceAtY));
					BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, closestGridCell, newGlobalFoodPosition.x < closestGridCell.position.x);
				}
				else {
					parentStack = _spinningPlate.foodParent;
					newLocalFoodPosition = closestGridCell.localPosition + new Vector3(0, distanceAtY);
				}
			}
			else {
				PlatingFood foodHitted = hit.collider.GetComponent<PlatingFood>();
				parentStack = foodHitted.parentingTransform;
				foodHitted.AddFoodConnection(platingFood);
				platingFood.foodGridCell = foodHitted.foodGridCell;
				platingFood.stackedOntoFood = foodHitted;
				platingFood.meshCollider.enabled = true;
				RaycastHit bottomHit;
				// An upward cast from the hit point on the dragged mask looks for this food's own
				// underside. When it hits this food, the vertical offset is measured from that
				// exact point; e.g. pivot y 0.9 and underside 0.8 put the pivot 0.1 above the hit
				// point.
				if (Physics.SphereCast(hit.point, SphereCastWidth * 0.5f, Vector3.up, out bottomHit, 10f, _platingStation.draggedPlatingFoodMask)) {
					if ((bottomHit.collider as MeshCollider) == platingFood.meshCollider) {
						platingVertex = bottomHit.point;
						distanceAtY = (newGlobalFoodPosition.y - platingVertex.y);
					}
				}
				newLocalFoodPosition = hit.transform.InverseTransformPoint(hit.point + new Vector3(0, distanceAtY));
			}
			// Bounce direction: true when the food lands left of the hit object on x.
			BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, platingFood.foodGridCell, newGlobalFoodPosition.x < hit.transform.position.x);
		}
		else {
			// Nothing below, check best placement cell by distance (evaluating previous overrun or not)
			FoodGridCell initialPlacementGridCell = _mainFoodGrid.FindClosestGridCellFromPosition(newGlobalFoodPosition);
			if (!CanBePlacedInCell(initialPlacementGridCell)) {
				initialPlacementGridCell = _mainFoodGrid.EvaluatePlacementCell(platingFood, FoodGrid.PlacementOrderType.PlacementArrayReverse);
			}
			platingFood.foodGridCell = initialPlacementGridCell;
			if (platingFood.foodGridCell.platingFoodStack.Count > 0) {
				PlatingFood stackTop = initialPlacementGridCell.GetStackTop();
				parentStack = stackTop.parentingTransform;
				stackTop.AddFoodConnection(platingFood);
				platingFood.stackedOntoFood = stackTop;
				newLocalFoodPosition = stackTop.transform.InverseTransformPoint(stackTop.FindClosestVertexPositionFromPosition(initialPlacementGridCell.position + new Vector3(0, 1)) + new Vector3(0, distanceAtY));
				BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, initialPlacementGridCell, newGlobalFoodPosition.x < initialPlacementGridCell.position.x);
			}
			else {
				parentStack = _spinningPlate.foodParent;
				newLocalFoodPosition = initialPlacementGridCell.localPosition + new Vector3(0, distanceAtY);
			}
		}
		platingFood.BounceImpact(platingFood.foodInstance.blueprint.foodBehaviourSettings.density, 1f, platingFood.transform.position.x < parentStack.position.x);
		_mainFoodGrid.AddToCellStack(platingFood, platingFood.foodGridCell.index);
		// Being just added, the food is the top of its cell, so its index is the last slot.
		platingFood.stackIndex = platingFood.foodGridCell.platingFoodStack.Count - 1;
		// Put the dragged food back in the ground, if applicable --------------------------------------------------------------------------
		if (_draggedChildStack != null) {
			for (int i = 0; i < _draggedChildStack.Length; i++) {
				PlatingFood foodAbove = _draggedChildStack[i];
				if (foodAbove != null && foodAbove.gameObject != null) {
					foodAbove.foodGridCell = platingFood.foodGridCell;
					_mainFoodGrid.AddToCellStack(foodAbove, foodAbove.foodGridCell.index);
					foodAbove.gameObject.layer = LayerMask.NameToLayer(PlatingFoodLayerName);
				}
			}
			JumpUpCellStack(_draggedChildStack[0].foodGridCell);
			_draggedChildStack = null;
			_draggedConnected = null;
		}
		_mainFoodGrid.CleanNullCellStack(platingFood.foodGridCell.index);
		Vector3 targetPosition = newLocalFoodPosition;
		platingFood.SetTargetPosition(targetPosition);
		// Unlike the other placement paths, the target position is set without
		// `StartAnimateTargetPosition` being called.
		platingFood.SetRealParent(parentStack);
		platingFood.meshCollider.enabled = true;
		JumpUpCellStack(platingFood.foodGridCell);
		// An extra jump for the placed food itself, on top of the stack-wide jump.
		platingFood.JumpUp(0.4f, 1f);
	}

	/// <summary>
	/// Recomputes each occupied cell's position and animates its bottom food to the new x and z,
	/// keeping the bottom food's target height.
	/// </summary>
	public void SetStackGridPositions()
	{
		for (int i = 0; i < _mainFoodGrid.gridCells.Length; i++) {
			FoodGridCell foodCell = _mainFoodGrid.gridCells[i];
			PlatingFood platingFood = foodCell.GetStackBottom();
			if (platingFood != null) {
				foodCell.UpdatePositionData(true);
				Vector3 cellPosition = foodCell.localPosition;
				Vector3 platingFoodPosition = platingFood.GetTargetPosition();
				platingFoodPosition.x = cellPosition.x;
				platingFoodPosition.z = cellPosition.z;
				platingFood.StartAnimateTargetPosition(platingFoodPosition);
			}
		}
	}

	/// <summary>
	/// Returns the carried food with the lowest world y, or null for an empty array;
	/// `_draggedChildStack` must not be null.
	/// </summary>
	private PlatingFood GetLowestPlatingFoodInDraggedStack()
	{
		float lowestY = float.PositiveInfinity;
		int index = -1;
		for (int i = 0; i < _draggedChildStack.Length; i++) {
			PlatingFood f = _draggedChildStack[i];
			float y = f.transform.position.y;
			if (y < lowestY) {
				lowestY = y;
				index = i;
			}
		}
		if (index > -1) {
			return _draggedChildStack[index];
		}
		return null;
	}

	/// <summary>
	/// Bounces every occupied cell with the same density impact.
	/// </summary>
	public void BounceAll(float densityImpact, bool inverse = false)
	{
		for (int i = 0; i < _mainFoodGrid.gridCells.Length; i++) {
			FoodGridCell foodCell = _mainFoodGrid.gridCells[i];
			if (foodCell.platingFoodStack != null && foodCell.platingFoodStack.Count > 0) {
				BounceCellStack(densityImpact, foodCell, inverse);
			}
		}
	}

	private void BounceCellStack(FoodBehaviourSettings fromBehaviour, FoodGridCell gridCell, bool inverse = false)
	{
		BounceCellStack(fromBehaviour.density, gridCell, inverse);
	}

	/// <summary>
	/// Only the bottom food gets the impact.
	/// </summary>
	private void BounceCellStack(float densityImpact, FoodGridCell gridCell, bool inverse = false)
	{
		PlatingFood platingFoodBottom = gridCell.GetStackBottom();
		if (platingFoodBottom != null) {
			platingFoodBottom.BounceImpact(densityImpact, 1f, inverse);
		}
	}

	public void JumpUpAll()
	{
		if (_mainFoodGrid == null || !_plateSwitching.HasCurrentPlate() || _mainFoodGrid.gridCells == null) return;
		for (int i = 0; i < _mainFoodGrid.gridCells.Length; i++) {
			FoodGridCell foodCell = _mainFoodGrid.gridCells[i];
			if (foodCell.platingFoodStack != null && foodCell.platingFoodStack.Count > 0) {
				JumpUpCellStack(foodCell);
			}
		}
	}

	/// <summary>
	/// Jumps each food in a stack, with height and delay rising with its position. Example with 3
	/// foods: fractions 0, 1/3 and 2/3 give delays 1.0, about 1.27 and about 1.53; the height is
	/// the curve value at each fraction times 0.2. The fraction never reaches 1.
	/// </summary>
	private void JumpUpCellStack(FoodGridCell gridCell)
	{
		int count = gridCell.platingFoodStack.Count;
		for (int i = 0; i < count; i++) {
			PlatingFood platingFood = gridCell.platingFoodStack[i];
			float stackPercent = (float)i / (float)count;
			float amount = _curves.platingStackJumpAmountCurve.Evaluate(stackPercent) * 0.2f;
			float delay = 1f + stackPercent * 0.8f;
			platingFood.JumpUp(amount, delay);
		}
	}

	/// <summary>
	/// Only draggers that are `PlatingFoodDragger` are released.
	/// </summary>
	public void ReleaseFoodDraggers()
	{
		if (platingFoodsInStation != null) {
			for (int i = 0; i < platingFoodsInStation.Count; i++) {
				PlatingFood platingFood = platingFoodsInStation[i];
				PlatingFoodDragger foodDragger = platingFood.dragger as PlatingFoodDragger;
				if (foodDragger != null) {
					foodDragger.ReleaseFood(true);
				}
			}
		}
	}

	public void ReleaseGui()
	{
		_rotationGui.Disappear(false);
	}

	public List<PlatingFood> GetPlatingFoods()
	{
		return platingFoodsOnPlate;
	}

	public int GetPlatingFoodsCount()
	{
		if (platingFoodsOnPlate == null) return 0;
		return platingFoodsOnPlate.Count;
	}

	/// <summary>
	/// Empties only the list; the grid cell stacks are left as they are.
	/// </summary>
	public void ClearPlatingFoodsOnPlate()
	{
		platingFoodsOnPlate.Clear();
	}

	public void ClearStickersOnPlate()
	{
		_accessoryManager.ClearAccessoriesInScene();
	}

	/// <summary>
	/// Returns the first disabled selection GUI. When all are in use, it returns the one with the
	/// oldest last-interaction time, e.g. times 4, 2 and 7 pick the second. The returned GUI is
	/// remembered for `SelectedTick`.
	/// </summary>
	public SelectionGUI GetSelectionGui()
	{
		float minimumTime = float.PositiveInfinity;
		int indexPick = 0;
		for (int i = 0; i < _platingStation.selectionGuiPool.Length; i++) {
			SelectionGUI selectionGui = _platingStation.selectionGuiPool[i];
			if (!selectionGui.IsEnabled()) {
				_lastSelectionGuiUsed = selectionGui;
				return selectionGui;
			}
			else {
				float interactionTime = selectionGui.GetLastTimeInteracted();
				if (interactionTime < minimumTime) {
					minimumTime = interactionTime;
					indexPick = i;
				}
			}
		}
		SelectionGUI pickedSelectionGui = _platingStation.selectionGuiPool[indexPick];
		_lastSelectionGuiUsed = pickedSelectionGui;
		return pickedSelectionGui;
	}

	public PrePlacementCollider GetPrePlacementCollider()
	{
		// Cycles through the pre-placement colliders; with three colliders the indices go 0, 1, 2,
		// 0.
		_currentPrePlacementColliderIndex = (_currentPrePlacementColliderIndex + 1) % _platingStation.prePlacementColliders.Length;
		return _platingStation.prePlacementColliders[_currentPrePlacementColliderIndex];
	}

	public FoodGrid GetMainFoodGrid()
	{
		return _mainFoodGrid;
	}

	/// <summary>
	/// Lets a food dragged in from the tray take over the drag state. A drag already running is
	/// cancelled first: its dragger releases the food, the GUI hides, and an active rotation ends
	/// through `OnTouchEnd` on the rotation touch. `_dragger` is not set on this path.
	/// </summary>
	public void StartDraggingFromTray(PlatingFood platingFood, STTouch touch)
	{
		if (_isDraggingFoodOnPlate && _draggedPlatingFood != null) {
			if (_draggedPlatingFood.dragger != null) _draggedPlatingFood.dragger.ReleaseFood(true);
			ReleaseGui();
			if (_isRotatingFood && _secondaryFoodTouch != null) {
				OnTouchEnd(_secondaryFoodTouch);
				_secondaryFoodTouch = null;
				_isRotatingFood = false;
			}
		}
		_isDraggingFoodOnPlate = true;
		_draggedPlatingFood = platingFood;
		_firstFoodTouch = touch;
		_rotationGui.SetFoodPosition(_draggedPlatingFood.transform.position);
		_rotationGui.AppearRotationButton();
	}

	public void UpdateDraggingFromTray(STTouch touch)
	{
		// Only the touch that started the tray drag drives it.
		if (touch != _firstFoodTouch) return;
		if (_isDraggingFoodOnPlate) {
			if (_isRotatingFood) {
				if (_draggedPlatingFood != null && _draggedPlatingFood.transform != null) {
					if (touch == _firstFoodTouch) {
						_draggedPlatingFood.TouchRotateUpdate(_secondaryFoodTouch);
						_rotationGui.SetTouchPosition(_secondaryFoodTouch);
					}
				}
				else {
					_rotationGui.Disappear(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Resets every drag and rotation field once the tray touch ends; other touches are ignored.
	/// </summary>
	public void EndDraggingFromTray(STTouch touch)
	{
		if (touch != _firstFoodTouch) return;
		if (_isRotatingFood) {
			_draggedPlatingFood.TouchRotateEnd(touch);
			_isRotatingFood = false;
		}
		_rotationGui.Disappear(true);
		_firstFoodTouch = null;
		_draggedPlatingFood = null;
		_dragger = null;
		_isDraggingFoodOnPlate = false;
		_rotationGui.DisappearRotationButton();
	}

	/// <summary>
	/// Places a newly thrown food. The target cell comes from the grid's placement evaluation, and
	/// the plate may get a spin push. The food then stacks onto food found by a downward ray, onto
	/// the cell's top food, or straight into the cell. Returns false only when no cell is found.
	/// </summary>
	public bool SetThrownInPosition(PlatingFood platingFood)
	{
		FoodGridCell gridCell = _mainFoodGrid.EvaluatePlacementCell(platingFood, FoodGrid.PlacementOrderType.None);
		if (gridCell != null) {
			gridCell.UpdatePositionData(true);
			// Create vertical push into the plate motion ----------------------------------------------------------
			if (platingFoodsOnPlate.Count > 0) {
				Vector3 directionFromMiddle = (gridCell.position - _spinningPlate.plateTransform.position).normalized;
				float directionDotForward = Vector3.Dot(directionFromMiddle, Vector3.forward);
				float directionDotRight = Vector3.Dot(directionFromMiddle, Vector3.right);
				// Push strength: 50 times the sideways component of the direction from the plate
				// centre. When the cell lies behind the centre (forward dot below -0.1), it
				// becomes ±100 by side. Example: direction (0.6, 0, -0.8) gives 30, then 100.
				float addForce = 50 * directionDotRight;
				if (directionDotForward < -0.1f) {
					addForce = directionDotRight > 0 ? 100 : -100;
				}
				_spinningPlate.TryAddForce(addForce);
			}
			Vector3 platingFoodVertex = platingFood.FindClosestVertexPositionFromPosition(platingFood.transform.position - new Vector3(0f, 1f));
			float platingFoodDistanceAtY = platingFood.transform.position.y - platingFoodVertex.y;
			Vector3 targetPosition = Vector3.zero;
			Transform parentStack = null;
			Ray ray = new Ray(gridCell.position + new Vector3(0, 1), Vector3.down);
			RaycastHit hit;
			bool foundStackCollider = Physics.Raycast(ray, out hit, 10, _platingStation.platingFoodMask);
			PlatingFood foundPlatingFood = foundStackCollider ? hit.transform.GetComponent<PlatingFood>() : null;
			// A ray hit on food that belongs to another cell takes over that food's cell and
			// parent in place of the evaluated cell.
			if (foundStackCollider && foundPlatingFood.foodGridCell.index != gridCell.index) {
				// Food was found below, but in another cell, so we use that one ------------------------------------------
				platingFood.foodGridCell = foundPlatingFood.foodGridCell;
				parentStack = foundPlatingFood.parentingTransform;
				targetPosition = hit.transform.InverseTransformPoint(hit.point + new Vector3(0, platingFoodDistanceAtY));
				foundPlatingFood.AddFoodConnection(platingFood);
				platingFood.stackedOntoFood = foundPlatingFood;
				BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, platingFood.foodGridCell, platingFood.transform.position.x < parentStack.position.x);
			}
			else {
				if (gridCell.platingFoodStack.Count > 0) {
					platingFood.foodGridCell = gridCell;
					PlatingFood stackTop = gridCell.GetStackTop();
					if (stackTop != null) {
						Ray topRay = new Ray(stackTop.transform.position + new Vector3(0, 1), Vector3.down);
						RaycastHit stackHit;
						MeshCollider foundMeshCollider = stackTop.meshCollider;
						// While the top food is still animating, a pre-placement collider is set
						// at its final target position, so the ray hits where the top food will
						// end up and not where it is now.
						if (stackTop.IsLerpingGraphics()) {
							PrePlacementCollider preCollider = GetPrePlacementCollider();
							preCollider.SetPlacementCollider(stackTop, stackTop.GetGlobalTargetPosition());
							topRay = new Ray(preCollider.transform.position + new Vector3(0, 1), Vector3.down);
							foundMeshCollider = preCollider.placementCollider;
						}
						if (foundMeshCollider.Raycast(topRay, out stackHit, 10)) {
							targetPosition = stackHit.transform.InverseTransformPoint(stackHit.point + new Vector3(0, platingFoodDistanceAtY));
						}
						else {
							// When the ray misses, the top food's vertex closest to a spot 1 unit
							// above the cell gives the landing height.
							Vector3 platingVertex = stackTop.FindClosestVertexPositionFromPosition(gridCell.position + new Vector3(0, 1));
							targetPosition = stackTop.transform.InverseTransformPoint(platingVertex + new Vector3(0, platingFoodDistanceAtY));
						}
						parentStack = stackTop.parentingTransform;
						stackTop.AddFoodConnection(platingFood);
						platingFood.stackedOntoFood = stackTop;
						BounceCellStack(platingFood.foodInstance.blueprint.foodBehaviourSettings, platingFood.foodGridCell, platingFood.transform.position.x < parentStack.position.x);
					}
					else {
						parentStack = _spinningPlate.foodParent;
						targetPosition = gridCell.localPosition + new Vector3(0, platingFoodDistanceAtY);
						platingFood.foodGridCell = gridCell;
					}
				}
				else {
					parentStack = _spinningPlate.foodParent;
					targetPosition = gridCell.localPosition + new Vector3(0, platingFoodDistanceAtY);
					platingFood.foodGridCell = gridCell;
				}
			}
			platingFood.SetRealParent(parentStack);
			Vector3 setTargetPosition = targetPosition;
			platingFood.SetTargetPosition(setTargetPosition);
			platingFood.StartAnimateTargetPosition(setTargetPosition);
			platingFood.BounceImpact(platingFood.foodInstance.blueprint.foodBehaviourSettings.density, 1f, false);
			// Only a food not yet on the plate is added to the grid and the plate list, so
			// repeated calls don't enter it twice.
			if (!platingFoodsOnPlate.Contains(platingFood)) {
				_mainFoodGrid.AddToCellStack(platingFood, platingFood.foodGridCell.index);
				platingFood.stackIndex = platingFood.foodGridCell.platingFoodStack.Count - 1;
				AddToPlate(platingFood);
				_foodManager.SetLastPlateSpawnTimeToNow();
				if (!_accessoryManager.HasOpenedBoxes()) {
					_accessoryManager.OpenBoxes();
				}
			}
			_mainFoodGrid.CleanNullCellStack(platingFood.foodGridCell.index);
			platingFood.meshCollider.enabled = true;
			JumpUpCellStack(platingFood.foodGridCell);
			_addedOrRemovedFoodAtFrame = Time.frameCount;
			_foodManager.SetLastPlateSpawnTimeToNow();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds the union of renderer bounds of the plate foods. Foods still being plated are skipped
	/// unless there is only one food. With an empty plate it uses the station foods that have a
	/// dragger, and with nothing at all it returns default bounds.
	/// </summary>
	public Bounds GetFoodBoundsForCamera()
	{
		Bounds boundsFood = new Bounds();
		for (int i = 0; i < platingFoodsOnPlate.Count; i++) {
			PlatingFood food = platingFoodsOnPlate[i];
			if (food.IsBeingPlated() && platingFoodsOnPlate.Count > 1) continue;
			if (i == 0) {
				boundsFood = food.meshRenderer.bounds;
			}
			else {
				boundsFood.Encapsulate(food.meshRenderer.bounds);
			}
		}
		if (platingFoodsOnPlate.Count == 0 && platingFoodsInStation.Count > 0) {
			bool firstFood = true;
			for (int i = 0; i < platingFoodsInStation.Count; i++) {
				PlatingFood food = platingFoodsInStation[i];
				if (food.HasDragger()) {
					if (firstFood) {
						boundsFood = food.meshRenderer.bounds;
						firstFood = false;
					}
					else {
						boundsFood.Encapsulate(food.meshRenderer.bounds);
					}
				}
			}
		}
		return boundsFood;
	}

	public bool CanAddFoodToPlate()
	{
		// Example: a stamp at frame 100 gives false through frame 103 and true from frame 104.
		return Time.frameCount > _addedOrRemovedFoodAtFrame + 3;
	}

	public void PlayStackIndicationSound(int note, Vector3 position)
	{
		// The pitch for the note is clamped to between 1 and 2 before the effect plays at the
		// given position.
		float pitch = AudioManager.GetPitchFromNote(note);
		pitch = Mathf.Clamp(pitch, 1f, 2f);
		AudioManager.PlayEffect(_audio.stackingIndication, position, -1f, pitch);
	}

	public void PlayStackRemovalSound(Vector3 position)
	{
		AudioManager.PlayEffect(_audio.stackingRemovalStart, position, -1f, -1f);
	}
}
