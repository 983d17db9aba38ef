/*
 * Coordinates the accessory boxes and the dragging of accessories at the plating station. Box
 * touches go to the box whose collider the ray hits. A drag from a box, or a touch on an accessory
 * already in the scene, creates an AccessoryDragger kept in _draggers and made _currentDragger.
 * While a dragger is current, a new touch becomes its secondary touch for rotation. Drag positions
 * come from projecting the touch onto a rotated spawn plane and clamping the result around the
 * food grid. _accessoriesInScene counts placed accessories, and LateUpdate removes the oldest one
 * whenever the count exceeds the plate limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlatingFoodAccessoryManager : MonoBehaviour
{
	/// <summary>
	/// Static layer indexes filled from layer names in Awake; they are 0 until Awake runs.
	/// </summary>
	public static int PlatingFoodLayer;
	public static int AccessoryLayer;
	public static int DoNotShowOnPhotoLayer;
	
	[Header("Accessory Boxes")] 
	public PlatingFoodAccessoryBox[] accessoryBoxes;

	private bool _hasOpenedBoxes;

	[NonSerialized] public Transform cameraTransform;

	public LayerMask accessoryMask;
	public LayerMask accessoryPlacementMask;
	public LayerMask platingFoodMask;

	[Header("Settings")] public float accessoryAppearTime = 0.5f;
	public float accessoryDisappearTime = 0.5f;
	public float accessoryPlaceTime = 0.4f;

	public float minDragHeight = 0.2f;
	public float maxDragHeight = 2f;

	private AccessoryDragger _currentDragger;
	private AccessoryDragger _lastDraggerInUse;

	private List<AccessoryDragger> _draggers = new List<AccessoryDragger>();
	private List<PlatingFoodAccessory> _accessoriesInScene = new List<PlatingFoodAccessory>();

	private StationManager _stationManager;
	private PlatingStation _platingStation;
	private FoodGrid _foodGrid;
	private RotationGUI _rotationGui;

	/// <summary>
	/// Screen offset from the touch to the grabbed accessory; TouchToPos passes it to ToRay when
	/// casting the drag ray.
	/// </summary>
	private Vector2 _initTouchToStickerDelta;

	private void Awake()
	{
		cameraTransform = SimplyTouch.Instance.MainCamera.transform;
		PlatingFoodLayer = LayerMask.NameToLayer("PlatingFood");
		AccessoryLayer = LayerMask.NameToLayer("Accessory");
		DoNotShowOnPhotoLayer = LayerMask.NameToLayer("DoNotShowOnPhoto");
	}

	private void Start()
	{
		_stationManager = Game.Instance.stationManager;
		_platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
		_foodGrid = _platingStation.mainFoodGrid;
		_rotationGui = _platingStation.rotationGui;
	}

	private void LateUpdate()
	{
		// Removes at most one accessory per frame, so an overflow of several entries clears over
		// several frames.
		if (_accessoriesInScene != null && _accessoriesInScene.Count > PlatingTool.MaxAccessoriesOnPlate)
		{
			RemoveBottomAccessoryFromScene();
		}
	}

	public bool HasOpenedBoxes()
	{
		return _hasOpenedBoxes;
	}

	public void OpenBoxes()
	{
		if (_hasOpenedBoxes)
		{
			return;
		}

		for (int i = 0; i < accessoryBoxes.Length; i++)
		{
			accessoryBoxes[i].OpenBoxWithDelay();
		}

		_hasOpenedBoxes = true;
	}

	public bool IsTouchingBox(STTouch touch)
	{
		for (int i = 0; i < accessoryBoxes.Length; i++)
		{
			if (accessoryBoxes[i].IsTouchingBox(touch))
			{
				return true;
			}
		}

		return false;
	}

	public bool IsDraggingSticker()
	{
		return _currentDragger != null;
	}

	/// <summary>
	/// Returns the index of the first box hit, or -1; the box-ID overloads below treat -1 or lower
	/// as no box.
	/// </summary>
	public int IsTouchingBoxID(STTouch touch)
	{
		for (int i = 0; i < accessoryBoxes.Length; i++)
		{
			if (accessoryBoxes[i].IsTouchingBox(touch))
			{
				return i;
			}
		}

		return -1;
	}

	public void OnTouchBoxStart(STTouch touch)
	{
		for (int i = 0; i < accessoryBoxes.Length; i++)
		{
			var box = accessoryBoxes[i];
			if (box.IsTouchingBox(touch))
			{
				box.OnTouchBoxStart(touch);
				break;
			}
		}
	}

	public void OnTouchBoxStart(STTouch touch, int boxID)
	{
		if (boxID <= -1)
		{
			return;
		}

		accessoryBoxes[boxID].OnTouchBoxStart(touch);
	}

	public void OnTouchBoxUpdate(STTouch touch, int boxID)
	{
		if (boxID <= -1)
		{
			return;
		}

		accessoryBoxes[boxID].OnTouchBoxUpdate(touch);
	}

	public void OnTouchBoxEnd(STTouch touch, int boxID)
	{
		if (boxID <= -1)
		{
			return;
		}

		accessoryBoxes[boxID].OnTouchBoxEnd(touch);
	}
	
	/// <summary>
	/// Returns null when the accessory already has a dragger, so one accessory cannot be held by
	/// two touches.
	/// </summary>
	private AccessoryDragger AddDragger(STTouch touch, PlatingFoodAccessory accessory)
	{
		for (int i = 0; i < _draggers.Count; i++)
		{
			if (_draggers[i].accessory == accessory)
			{
				return null;
			}
		}

		var dragger = new AccessoryDragger(touch, accessory);
		_draggers.Add(dragger);
		_lastDraggerInUse = dragger;
		
		return dragger;
	}

	/// <summary>
	/// Matches on the primary touch only; a secondary rotation touch releases no dragger here.
	/// </summary>
	private AccessoryDragger ReleaseDragger(STTouch touch)
	{
		for (int i = 0; i < _draggers.Count; i++)
		{
			var dragger = _draggers[i];
			if (dragger.touch == touch)
			{
				_draggers.RemoveAt(i);
				return dragger;
			}
		}

		return null;
	}

	public void AddAccessoryToScene(PlatingFoodAccessory accessory)
	{
		if (!_accessoriesInScene.Contains(accessory))
		{
			_accessoriesInScene.Add(accessory);
		}
	}

	public void RemoveAccessoryFromScene(PlatingFoodAccessory accessory)
	{
		if (_accessoriesInScene.Contains(accessory))
		{
			_accessoriesInScene.Remove(accessory);
		}
	}

	/// <summary>
	/// Index 0 is the earliest-added entry, because AddAccessoryToScene appends.
	/// </summary>
	public void RemoveBottomAccessoryFromScene()
	{
		if (_accessoriesInScene.Count > 0)
		{
			var accessory = _accessoriesInScene[0];
			if (accessory != null)
			{
				accessory.Disappear(true);
				RemoveAccessoryFromScene(accessory);
			}
		}
	}

	public int GetAccessoriesInSceneCount()
	{
		return _accessoriesInScene.Count;
	}

	public void ClearAccessoriesInScene()
	{
		_accessoriesInScene.Clear();
	}
	
	/// <summary>
	/// Unlike TryStartDragTouch, this leaves _initTouchToStickerDelta as it is; TryEndDragTouch
	/// resets that offset to zero when a dragger is released.
	/// </summary>
	public void StartDragAccessoryFromBox(STTouch touch, PlatingFoodAccessory accessory)
	{
		if (accessory != null)
		{
			var dragger = AddDragger(touch, accessory);
			if (dragger != null)
			{
				dragger.TouchStart();

				_currentDragger = dragger;
				_rotationGui.AppearRotationButton();
				touch.Used = true;
			}
		}
	}

	public bool TryStartDragTouch(STTouch touch)
	{
		// A touch arriving while a drag is active becomes the rotation touch, replacing any
		// earlier secondary touch.
		if (_currentDragger != null)
		{
			_currentDragger.secondaryTouch = touch;
			_currentDragger.TouchRotateStart();
			_rotationGui.Appear();
			touch.Used = true;
			return true;
		}

		// Food takes precedence: a ray that hits food returns false before any accessory is
		// checked.
		if (IsTouchingFood(touch))
		{
			return false;
		}

		var accessory = TouchToAccessory(touch);
		if (accessory != null)
		{
			var dragger = AddDragger(touch, accessory);
			if (dragger != null)
			{
				Vector2 accessoryScreenPosition = SingleBehaviour<SimplyTouch>.Instance.MainCamera.WorldToScreenPoint(accessory.transform.position);
				// Offset in pixels; e.g. an accessory at (500,800) and a touch at (450,780) give
				// (50,20).
				_initTouchToStickerDelta = accessoryScreenPosition - touch.Position;
				dragger.initTouchToStickerDelta = _initTouchToStickerDelta;
				dragger.TouchStart();
				_currentDragger = dragger;

				_rotationGui.AppearRotationButton();
				
				return true;
			}
		}

		return false;
	}

	private bool IsTouchingFood(STTouch touch)
	{
		var screenRay = touch.ToRay();
		if (Physics.Raycast(screenRay, 100f, platingFoodMask))
		{
			return true;
		}

		return false;
	}

	public void TryUpdateDragTouch(STTouch touch)
	{
		if (_currentDragger != null && _currentDragger.secondaryTouch == touch)
		{
			_currentDragger.TouchRotateUpdate();
			_rotationGui.SetTouchPosition(_currentDragger.secondaryTouch);
		}

		for (int i = 0; i < _draggers.Count; i++)
		{
			var dragger = _draggers[i];
			if (dragger.touch == touch)
			{
				if (dragger.accessory.IsRotating())
				{
					// Subtracts this frame's finger movement from the offset, so position plus
					// offset stays fixed while rotating; e.g. a move from (100,100) to (120,100)
					// adds (-20,0).
					_initTouchToStickerDelta += touch.PrevPosition - touch.Position;
				}
				
				var touchWorldPosition = TouchToPos(touch);
				// Keeps the point within radius 1 of the grid horizontally and between
				// minDragHeight and maxDragHeight above it.
				var touchWorldPositionInDepth = ClampPos(touchWorldPosition);
				
				dragger.initTouchToStickerDelta = _initTouchToStickerDelta;
				dragger.touchWorldPositionInDepth = touchWorldPositionInDepth;
				dragger.TouchUpdate();
			}
		}
	}
	
	public void TryEndDragTouch(STTouch touch)
	{
		// Any ending touch ends rotation on the current dragger, whether it was the primary or the
		// secondary touch.
		if (_currentDragger != null)
		{
			_currentDragger.TouchRotateEnd();
			_rotationGui.Disappear(true);
		}
		
		var dragger = ReleaseDragger(touch);
		if (dragger != null)
		{
			dragger.TouchEnd();
			dragger.initTouchToStickerDelta = Vector2.zero;
			_initTouchToStickerDelta = Vector2.zero;

			_rotationGui.DisappearRotationButton();
		}

		// _currentDragger is cleared only once no dragger remains.
		if (_draggers == null || _draggers.Count == 0)
		{
			_currentDragger = null;
		}
	}

	public PlatingFoodAccessory TouchToAccessory(STTouch touch)
	{
		var screenRay = touch.ToRay();
		if (Physics.Raycast(screenRay, out var hit, 100f, accessoryMask))
		{
			var dragger = hit.transform.GetComponent<PlatingFoodAccessory>();
			if (dragger != null)
			{
				return dragger;
			}
		}

		return null;
	}
	
	
	private bool IsTouchingAccessory(STTouch touch)
	{
		var screenRay = touch.ToRay();
		if (Physics.Raycast(screenRay, out var hit, 100f, accessoryMask))
		{
			return true;
		}

		return false;
	}

	public bool IsDraggingAccessory()
	{
		return _currentDragger != null;
	}

	/// <summary>
	/// Works relative to the grid position, clamping the horizontal offset to length 1 and the
	/// height to the drag range; e.g. a relative (3,0,4) with min 0.2 becomes (0.6,0.2,0.8).
	/// </summary>
	public Vector3 ClampPos(Vector3 pos)
	{
		var gridpos = _foodGrid.gridTransform.position;
		var relpos = pos - gridpos;
		var radpos = new Vector2(relpos.x,relpos.z);
		radpos = Vector2.ClampMagnitude(radpos, 1);
		relpos.x = radpos.x;
		relpos.z = radpos.y;

		relpos.y = Mathf.Max(relpos.y, minDragHeight);
		relpos.y = Mathf.Min(relpos.y, maxDragHeight);
		return gridpos + relpos;
	}
	
	public Vector3 TouchToPos(STTouch touch)
	{
		var plane = _platingStation.GetFoodSpawnPlane(0);
		// Rotates the plane normal 90 degrees about world X, keeping the old plane's point nearest
		// the origin; e.g. an up normal (0,1,0) becomes (0,0,1).
		plane.SetNormalAndPosition(Quaternion.AngleAxis(90f, Vector3.right) * plane.normal, plane.ClosestPointOnPlane(Vector3.zero));
		float rayHit;
		var ray = touch.ToRay(_initTouchToStickerDelta);
		plane.Raycast(ray, out rayHit);
		// The hit point is lifted 0.1 units along the camera's up axis.
		return ray.GetPoint(rayHit) + SingleBehaviour<SimplyTouch>.Instance.MainCamera.transform.up * 0.1f;
	}

	/// <summary>
	/// Forgets only the last dragger; active draggers and scene accessories are left as they are.
	/// </summary>
	public void Reset()
	{
		_lastDraggerInUse = null;
	}
}
