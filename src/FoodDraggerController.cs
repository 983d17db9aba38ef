/*
 * Starts and routes food drags. It listens to touches at FOOD priority, starts a drag on each
 * unused press that lands on food, and forwards touches to every busy dragger. Draggers are pooled
 * and never destroyed: scene draggers are reused per prefab, tray draggers by type. `trayDraggers`
 * lists the tray draggers currently handed out. The convert methods move a live drag into a
 * different kind of dragger.
 */
using System.Collections.Generic;
using UnityEngine;

public class FoodDraggerController : MasterBehaviour
{
	public Physics2DFoodDragger physics2DDraggerPrefab;
	public TrayFoodDragger trayFoodDraggerPrefab;
	public PlatingFoodDragger platingFoodDraggerPrefab;
	public SceneFoodDragger defaultSceneFoodDraggerPrefab;

	/// <summary>
	/// Filled as tray draggers are handed out and emptied by `Free`.
	/// </summary>
	public List<TrayFoodDragger> trayDraggers { get; private set; }

	private FoodManager _foodManager;
	private StationManager _stationManager;

	private List<FoodDragger> _foodDraggers = new List<FoodDragger>();

	/// <summary>
	/// Pairs each scene dragger with its prefab so reuse only matches draggers made from the same
	/// prefab.
	/// </summary>
	private List<SceneFoodDraggerInstance> _sceneFoodDraggerInstances = new List<SceneFoodDraggerInstance>();

	private class SceneFoodDraggerInstance
	{
		public SceneFoodDragger foodDraggerPrefab;
		public SceneFoodDragger foodDraggerInstance;
	}

	public override void Setup() {
		base.Setup();
		SingleBehaviour<SimplyTouch>.Instance.AddTouchDelegate(OnTouch, STTouchPriority.FOOD);
		_foodManager = Game.Instance.foodManager;
		_stationManager = Game.Instance.stationManager;
		trayDraggers = new List<TrayFoodDragger>(10);
	}

	private void OnTouch(List<STTouch> touches) {
		for (int i = 0; i < touches.Count; ++i) {
			STTouch touch = touches[i];
			// Only presses in this frame that no other handler has used can start a drag.
			if (!touch.Used && touch.State == STTouchState.Press) {
				FoodInstance food = _foodManager.TouchToFoodInstance(touch);
				if (food != null) {
					StartFoodDragging(food, touch);
				}
			}
		}
		// Idle draggers are skipped; busy ones check for released touches.
		for (int i = 0; i < _foodDraggers.Count; ++i) {
			FoodDragger foodDragger = _foodDraggers[i];
			if (foodDragger.IsAvailable()) {
				continue;
			}
			foodDragger.OnTouch(touches);
		}
	}

	private void StartFoodDragging(FoodInstance food, STTouch touch) {
		GetDragger(food, touch);
	}

	private FoodDragger GetDragger(FoodInstance food, STTouch touch) {
		FoodDragger dragger = null;
		FoodInstance draggedFood = food;
		if (food.foodGameObject != null) {
			if (food.foodGameObject.IsDraggable()) {
				dragger = GetDragger(_stationManager.station.GetFoodDraggerPrefab());
			}
			else {
				// For food that cannot be dragged itself, the station may supply other food to
				// drag. A null result means no drag starts.
				draggedFood = _stationManager.station.TryGettingDraggedFood(food);
				if (draggedFood != null) {
					dragger = GetDragger(_stationManager.station.GetFoodDraggerPrefab());
				}
			}
		}
		else if (food.platingFood != null) {
			dragger = GetDragger(_stationManager.station.GetFoodDraggerPrefab());
		}
		else if (food.trayFood != null) {
			dragger = GetTrayDragger();
		}

		if (dragger != null) {
			// The touch is marked used only once a dragger has actually taken it.
			touch.Used = true;
			dragger.SetFood(draggedFood, touch);
		}

		return dragger;
	}

	private SceneFoodDragger GetDragger(SceneFoodDragger foodDraggerPrefab) {
		if (foodDraggerPrefab == null) {
			// A null prefab falls back to the default, so it shares pool entries with explicit
			// requests for the default.
			foodDraggerPrefab = defaultSceneFoodDraggerPrefab;
		}
		// reuse an available dragger created from the same prefab
		for (int i = 0; i < _sceneFoodDraggerInstances.Count; ++i) {
			SceneFoodDraggerInstance sceneFoodDraggerInstance = _sceneFoodDraggerInstances[i];
			SceneFoodDragger foodDragger = sceneFoodDraggerInstance.foodDraggerInstance;
			if (sceneFoodDraggerInstance.foodDraggerPrefab == foodDraggerPrefab && foodDragger.IsAvailable()) {
				return foodDragger;
			}
		}

		// create dragger
		return AddSceneFoodDragger(foodDraggerPrefab);
	}

	private FoodDragger GetTrayDragger() {
		FoodDragger draggerToReturn = null;
		for (int i = 0; i < _foodDraggers.Count; ++i) {
			draggerToReturn = _foodDraggers[i];
			if (draggerToReturn is TrayFoodDragger && draggerToReturn.IsAvailable()) {
				trayDraggers.Add(draggerToReturn as TrayFoodDragger);
				return draggerToReturn;
			}
		}

		// No idle tray dragger exists, so a new one is created and added to both lists.
		draggerToReturn = Instantiate(trayFoodDraggerPrefab);
		trayDraggers.Add(draggerToReturn as TrayFoodDragger);
		if (!_foodDraggers.Contains(draggerToReturn)) {
			_foodDraggers.Add(draggerToReturn);
		}
		return draggerToReturn;
	}

	/// <summary>
	/// Returns the dragger unchanged when it is already a `T`. Otherwise, and only while its touch
	/// is still held, the drag moves to a tray dragger, and the old one is released as not
	/// intentional. With a released touch it returns null.
	/// </summary>
	public T ConvertInto<T>(FoodDragger foodDragger) where T : FoodDragger {
		T newDragger = foodDragger as T;
		if (newDragger == null && foodDragger.HasValidTouch()) {
			newDragger = GetTrayDragger() as T;
			newDragger.PassDragger(foodDragger);
			foodDragger.ReleaseFood(false);
		}
		return newDragger;
	}

	private SceneFoodDragger AddSceneFoodDragger(SceneFoodDragger foodDraggerPrefab) {
		SceneFoodDragger foodDragger = Instantiate(foodDraggerPrefab);
		SceneFoodDraggerInstance sceneFoodDraggerInstance = new SceneFoodDraggerInstance() {
			foodDraggerPrefab = foodDraggerPrefab,
			foodDraggerInstance = foodDragger
		};
		_sceneFoodDraggerInstances.Add(sceneFoodDraggerInstance);
		if (!_foodDraggers.Contains(foodDragger)) {
			_foodDraggers.Add(foodDragger);
		}
		return foodDragger;
	}

	private void RemoveSceneFoodDragger(SceneFoodDragger foodDragger) {
	}

	public SceneFoodDragger ConvertIntoSceneFoodDragger(FoodDragger foodDragger, SceneFoodDragger foodDraggerPrefab) {
		if (foodDraggerPrefab == null) {
			foodDraggerPrefab = defaultSceneFoodDraggerPrefab;
		}
		SceneFoodDragger newDragger = foodDragger as SceneFoodDragger;
		if (newDragger == null && foodDragger.HasValidTouch()) {
			newDragger = GetDragger(foodDraggerPrefab);
			newDragger.PassDragger(foodDragger);
			// The old dragger is released with the default intentional flag, unlike `ConvertInto`.
			foodDragger.ReleaseFood();
		}
		return newDragger;
	}

	public void Free(FoodDragger foodDragger) {
		// Scene draggers need no bookkeeping here. Tray draggers leave `trayDraggers` but stay in
		// `_foodDraggers` for reuse.
		SceneFoodDragger sceneFoodDragger = foodDragger as SceneFoodDragger;
		if (sceneFoodDragger != null) {
		}
		else {
			TrayFoodDragger trayFoodDragger = foodDragger as TrayFoodDragger;
			trayDraggers.Remove(trayFoodDragger);
		}
	}

	public void StartFoodDraggingFromElsewhere(FoodInstance food, STTouch touch) {
		if (food != null) {
			StartFoodDragging(food, touch);
		}
	}

	public bool TouchHasFoodDragger(STTouch touch) {
		for (int i = 0; i < _foodDraggers.Count; ++i) {
			FoodDragger foodDragger = _foodDraggers[i];
			if (foodDragger.HasTouch(touch)) {
				return true;
			}
		}
		return false;
	}

	public FoodDragger GetLastInteractedFoodDragger() {
		// Starting at 0 means draggers with no touches, which report `float.MinValue`, are never
		// chosen. The result is null when no dragger has a touch that started after time 0.
		float bestTouchTime = 0f;
		FoodDragger lastDragger = null;
		for (int i = 0; i < _foodDraggers.Count; ++i) {
			FoodDragger foodDragger = _foodDraggers[i];
			float touchTime = foodDragger.GetLastInteractionTime();
			if (touchTime > bestTouchTime) {
				bestTouchTime = touchTime;
				lastDragger = foodDragger;
			}
		}
		return lastDragger;
	}
}
