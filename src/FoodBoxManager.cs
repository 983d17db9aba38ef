/*
 * Connects the food boxes under this tool to touches and station changes. A touch is matched to a
 * box with a raycast on the box layer. Selecting the fridge station refills every box and opens
 * the tray. While this tool updates, a closed tray sends the station back to the door.
 */
using UnityEngine;

public class FoodBoxManager : ToolGUI
{
	private FoodBox[] _foodBoxes;
	private int _foodBoxLayer;
	private FoodManager _foodManager;
	private StationManager _stationManager;

	public override void Setup() {
		base.Setup();
		// Converts the layer index into a bit mask for `Physics.Raycast`.
		_foodBoxLayer = 1 << LayerMask.NameToLayer("FoodBox");
		_foodBoxes = GetComponentsInChildren<FoodBox>();
		_foodManager = Game.Instance.foodManager;
		_stationManager = Game.Instance.stationManager;
		_stationManager.onStationSelect += OnStationSelect;
	}

	private void OnStationSelect() {
		if (_stationManager.station.type == StationType.Fridge) {
			for (int i = 0; i < _foodBoxes.Length; ++i) {
				_foodBoxes[i].Refill();
			}
			if (!Game.Instance.trayManager.IsOpen()) {
				Game.Instance.trayManager.Open(animateTransition:true, ignoreIfRecentlyChanged:false);
			}
		}
	}

	public override void OnStationUpdate() {
		base.OnStationUpdate();

		if (!Game.Instance.trayManager.IsOpen()) {
			_stationManager.Select(StationType.Door, animateTransition:true);
		}
	}

	public bool IsTouchingBox(STTouch touch) {
		float width = Screen.width;
		float height = Screen.height;
		float ratio = width / height;

		Ray ray = touch.ToRay();

		// On screens no wider than 4:3, touches in the rightmost 13% of the width never reach a
		// box.
		if (ratio <= 4f / 3 && touch.Position.x > Screen.width * 0.87f) {
			return false;
		}

		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 100, _foodBoxLayer)) {
			FoodBox foodBox = GameObjectToFoodBox(hit.collider.gameObject);
			if (foodBox != null && foodBox.IsInterestedInTouch(touch)) {
				// Marking the touch used makes `FoodDraggerController.OnTouch` skip it. The box
				// then starts its own drag through `OnTouchStart`.
				touch.Used = true;
				foodBox.OnTouchStart(touch);
				return true;
			}
		}

		return false;
	}

	private FoodBox GameObjectToFoodBox(GameObject foodBoxGameObject) {
		for (int i = 0; i < _foodBoxes.Length; ++i) {
			FoodBox foodBox = _foodBoxes[i];
			if (foodBox.gameObject == foodBoxGameObject) {
				return foodBox;
			}
		}
		return null;
	}
}
