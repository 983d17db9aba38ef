/*
 * Shows a fixed set of child food models in a box and swaps them with draggable food as the player
 * takes items out or puts them back. `_ingredientCount` tracks how many models still count as
 * inside the box. `OnTouchStart` hides the model that best matches the touch, creates a scene food
 * from its blueprint and hands it to the dragger controller and the tray. `DropTrayFood` does the
 * reverse: it shows a hidden model of the same type at the tray food's pose, lerps it home and
 * destroys the tray instance. `Setup` must run before either, because both use the cached
 * managers.
 */
using UnityEngine;
using System.Collections.Generic;

public class FoodBox : MasterBehaviour
{
	private enum Reaction
	{
		None,
		Grab,
		Drop
	}

	private FoodBlueprint _foodBlueprint;
	private FoodLoader[] _foods;
	private FoodLoader _lerpingFood;
	private Bounds _localBounds;
	private Bounds _worldBounds;
	private FoodManager _foodManager;
	private TrayManager _trayManager;
	private Fridge _fridge;

	/// <summary>
	/// Play mode overwrites this default in `Awake` with the number of child models.
	/// </summary>
	private int _ingredientCount = 20;

	public bool isInteractable;

	private List<TrayFood> _draggedTrayFood = new List<TrayFood>();

	/// <summary>
	/// Runs only in play mode. Each model's start pose is recorded so `LerpToOriginalConfiguration`
	/// can return to it. The loader component is disabled, but its game object stays active and
	/// visible.
	/// </summary>
	public void Awake() {
		if (Application.isPlaying) {
			_foods = GetComponentsInChildren<FoodLoader>();
			for (int i = 0; i < _foods.Length; ++i) {
				FoodLoader food = _foods[i];
				if (_foodBlueprint == null) {
					_foodBlueprint = food.foodBlueprint;
				}
				food.FetchStartConfiguration();
				food.enabled = false;
			}
			_ingredientCount = _foods.Length;
		}
	}

	public override void Setup() {
		base.Setup();
		_foodManager = Game.Instance.foodManager;
		_trayManager = Game.Instance.trayManager;
		_fridge = Game.Instance.fridge;
	}

	public void DropTrayFood(TrayFood trayFood) {
		// The index is clamped so a full box still yields a valid model. For example, with 6
		// models and a count of 6, index 5 is used.
		FoodLoader food = _foods[Mathf.Min(_ingredientCount, _foods.Length - 1)];
		FoodLoader foodToHideOnTransitionEnd = null;

		// When the box is full, no hidden model is free. One shared clone animates in over the
		// real model, and the real model is told to disappear. While the clone is still active
		// from an earlier drop, `food` becomes null and nothing is shown.
		if (_ingredientCount >= _foods.Length) {
			if (_lerpingFood == null) {
				// The clone is built once, under the same parent. `Start` and
				// `FetchStartConfiguration` prepare it to lerp, and `disableOnTransitionEnd` makes
				// it hide itself again when done.
				_lerpingFood = Instantiate(food, food.transform.position, food.transform.rotation, food.transform.parent);
				_lerpingFood.Start();
				_lerpingFood.FetchStartConfiguration();
				_lerpingFood.disableOnTransitionEnd = true;
				_lerpingFood.gameObject.SetActive(false);
			}
			if (!_lerpingFood.gameObject.activeSelf) {
				_lerpingFood.resetOnTransitionEnd = food;
				foodToHideOnTransitionEnd = food;
				food = _lerpingFood;
			}
			else {
				food = null;
			}
		}
		else {
			// Picks the first hidden model whose blueprint type matches the dropped food.
			FoodType foodType = trayFood.foodInstance.blueprint.Type;
			for (int i = 0; i < _foods.Length; ++i) {
				food = _foods[i];
				if (!food.gameObject.activeSelf && food.foodBlueprint.Type == foodType) {
					break;
				}
			}
		}

		if (food != null) {
			ReactTo(food, Reaction.Drop);
			food.gameObject.SetActive(true);
			// The model starts at the tray food's pose, converted into scene space, so the lerp
			// home begins where the player let go.
			Vector3 position = _trayManager.TrayPosToScenePos(trayFood.transform.position, trayFood.gameObject.layer);
			Quaternion rotation = _trayManager.TrayRotToSceneRot(trayFood.transform.rotation, trayFood.gameObject.layer);
			food.transform.SetPositionAndRotation(position, rotation);
			Game.Instance.foodAudioController.PlayFoodPutBackInFridge(trayFood.foodInstance, position);

			Bounds trayModelBounds = trayFood.foodInstance.GetCombinedBounds();
			food.transform.localScale = food.GetOriginalScale();
			// Scale is reset to the original first, so the multiplier is not applied on top of an
			// earlier drop's scale.
			food.transform.localScale *= _trayManager.TrayScaleToSceneScale(trayModelBounds, food.GetBounds()) * food.pickUpScaleFactor;
			food.LerpToOriginalConfiguration();
			if (foodToHideOnTransitionEnd != null) {
				foodToHideOnTransitionEnd.AnimateDisappear();
			}
		}

		// The count never rises above the number of models.
		if (_ingredientCount < _foods.Length) {
			++_ingredientCount;
		}

		// The tray food is always untracked and destroyed, even when no model was shown.
		_draggedTrayFood.Remove(trayFood);
		_foodManager.DestroyFoodInstance(trayFood.foodInstance);
	}

	public void ReactToRotation(float rotation) {
		for (int i = 0; i < _foods.Length; ++i) {
			FoodLoader food = _foods[i];
			if (food.gameObject.activeSelf) {
				food.ReactToRowMovement(rotation);
			}
		}
	}

	public void SetCollider(BoxCollider boxCollider) {
		// Bounds are kept in box-local space so `IntersectsRay` can rebuild them in world space
		// after the box moves. The collider is destroyed once it has been read.
		_localBounds = new Bounds(transform.InverseTransformPoint(boxCollider.bounds.center), transform.InverseTransformVector(boxCollider.bounds.size));
		Destroy(boxCollider);
	}

	/// <summary>
	/// True only for fresh-from-box food whose type and display mesh match one of this box's
	/// models.
	/// </summary>
	public bool IsOriginalTrayFood(TrayFood trayFood) {
		if (trayFood.foodInstance.IsFreshFromBox()) {
			FoodType foodType = trayFood.foodInstance.blueprint.Type;
			for (int i = 0; i < _foods.Length; ++i) {
				FoodLoader food = _foods[i];
				if (food.foodBlueprint.Type == foodType && food.HasMesh(trayFood.foodInstance.displayMesh)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Nudges every other visible model and the fridge. A grab uses weaker values (0.25, -1) and a
	/// drop stronger ones (0.5, 0.3).
	/// </summary>
	private void ReactTo(FoodLoader food, Reaction reaction) {
		for (int i = 0; i < _foods.Length; ++i) {
			FoodLoader otherFood = _foods[i];
			if (otherFood != food && otherFood.gameObject.activeSelf) {
				if (reaction == Reaction.Grab) {
					otherFood.ReactToFoodGrab(food, 0.25f, -1);
				}
				else if (reaction == Reaction.Drop) {
					otherFood.ReactToFoodGrab(food, 0.5f, 0.3f);
				}
			}
		}
		if (reaction == Reaction.Grab) {
			_fridge.ReactToImpact(-1, -1);
		}
		else if (reaction == Reaction.Drop) {
			_fridge.ReactToImpact(0.3f, 1);
		}
	}

	public bool HasFood(FoodType foodType) {
		// Only the first model's type is checked.
		return _foods[0].foodBlueprint.Type == foodType;
	}

	public bool IntersectsRay(Ray ray) {
		// Rebuilt from the current transform on every call, so box movement is taken into account.
		_worldBounds.center = transform.TransformPoint(_localBounds.center);
		_worldBounds.size = transform.TransformVector(_localBounds.size);
		return _worldBounds.IntersectRay(ray);
	}

	public void Refill() {
		// Refills only an empty box. With the count at 0, the loop reactivates every model.
		if (_ingredientCount > 0) {
			return;
		}

		for (int i = _ingredientCount; i < _foods.Length; ++i) {
			Transform food = _foods[i].transform;
			food.gameObject.SetActive(true);
		}

		_ingredientCount = _foods.Length;
	}

	public bool IsInterestedInFood(FoodInstance foodInstance) {
		// Dragging food into the box is accepted only when at least one model is missing. The food
		// must also be fresh from a box and use the very same blueprint object as the first model.
		bool canDragIn = _foods.Length > 0 && _ingredientCount < _foods.Length;
		if (canDragIn) {
			return foodInstance.IsFreshFromBox()
				&& _foods[0].foodBlueprint == foodInstance.blueprint
				;
		}
		return false;
	}

	public bool IsInterestedInTouch(STTouch touch) {
		return isInteractable && _ingredientCount > 0;
	}

	public void OnTouchStart(STTouch touch) {
		// Decremented before a model is chosen. `IsInterestedInTouch` guarantees the count was
		// above 0.
		--_ingredientCount;

		Ray ray = touch.ToRay();
		// Projects the touch onto a plane through the box that faces along the z axis.
		Plane plane = new Plane(Vector3.forward, transform.position);
		float distance;
		plane.Raycast(ray, out distance);
		Vector3 position = ray.GetPoint(distance);
		int foodIndex = 0;
		float bestFoodScore = float.MaxValue;
		for (int i = 0; i < _foods.Length; ++i) {
			if (_foods[i].gameObject.activeSelf) {
				Vector3 foodPosition = _foods[i].transform.position;
				// Score is the squared XY distance to the touch point minus 0.1 times the model's
				// z. For example, two models both 1 unit away with z 0 and z 2 score 1 and 0.8, so
				// the one at z 2 wins.
				float foodScore = -foodPosition.z * 0.1f;
				foodPosition.z = position.z;
				foodScore += Vector3.SqrMagnitude(foodPosition - position);
				if (foodScore < bestFoodScore) {
					bestFoodScore = foodScore;
					foodIndex = i;
				}
			}
		}
		FoodLoader food = _foods[foodIndex];

		Transform foodTransform = food.transform;
		foodTransform.gameObject.SetActive(false);

		ReactTo(food, Reaction.Grab);

		Vector3 foodTransformPosition = foodTransform.position;
		Quaternion foodTransformRotation = foodTransform.rotation;
		Vector3 foodTransformScale = foodTransform.localScale * food.pickUpScaleFactor;

		// The shared blueprint's mesh and hull are swapped to this model's override only while the
		// scene food is created. They are restored right after, so other users of the blueprint
		// see the originals.
		Mesh pickedMesh = food.foodBlueprint.DisplayMesh;
		HullData pickedHullData = food.foodBlueprint.HullData;
		if (food.overrideMesh != null) {
			food.foodBlueprint.DisplayMesh = food.overrideMesh;
			if (food.foodVariation != null && food.foodVariation.HullData != null) {
				food.foodBlueprint.HullData = food.foodVariation.HullData;
			}
		}

		Food sceneFood = _foodManager.CreateFood(food.foodBlueprint, true);
		sceneFood.foodInstance.scaleFactor = food.startingScaleFactor;
		sceneFood.foodInstance.isFreshFromBox = true;
		sceneFood.transform.SetPositionAndRotation(foodTransformPosition, foodTransformRotation);
		sceneFood.transform.localScale = foodTransformScale;

		food.foodBlueprint.DisplayMesh = pickedMesh;
		food.foodBlueprint.HullData = pickedHullData;

		// Dragging starts before the tray decision below, so the touch already owns the new food.
		Game.Instance.foodDraggerController.StartFoodDraggingFromElsewhere(sceneFood.foodInstance, touch);

		Quaternion randomRotation = Quaternion.AngleAxis(Random.Range(-10f, 10f), Vector3.forward);
		Vector3 trayPosition = _foodManager.GetSpawnPosition(sceneFood, foodTransformPosition, randomRotation);
		// The tray is opened if closed. If it is then open, the food goes onto a temporal tray
		// plate; otherwise it lerps into the scene at a spawn position.
		if (!_trayManager.IsOpen()) {
			_trayManager.Open(animateTransition:true, ignoreIfRecentlyChanged:false);
		}
		if (_trayManager.IsOpen()) {
			TrayFood trayFood = _foodManager.PassFoodToTray(sceneFood, TrayPlateType.Temporal);

			// Tracked as dragged only while the touch has not already been released.
			if (trayFood != null && touch.State != STTouchState.Release) {
				trayFood.originalRotation = randomRotation;
				_draggedTrayFood.Add(trayFood);
			}
		}
		else {
			sceneFood.LerpIntoScene(trayPosition, randomRotation, foodTransformScale);
		}
	}

	public void OnTouchUpdate(STTouch touch) {
	}

	public void OnTouchEnd(STTouch touch) {
	}

	public void SetIsInteractable(bool isInteractable) {
		this.isInteractable = isInteractable;
	}
}
