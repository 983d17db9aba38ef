/*
 * Spawns one copy of each listed accessory prefab under this box and shows them one at a time once
 * the box is opened. An open is first requested, and Update carries it out openDelayTime seconds
 * later. While the box is open, a press released over it throws the shown accessory away and shows
 * the next one. A press that moves far enough instead hands a fresh clone to the manager for
 * dragging. The box tracks only one touch at a time, in _currentTouch.
 */
using System;
using UnityEngine;

public class PlatingFoodAccessoryBox : MonoBehaviour
{
	[Header("Accessories")]
	public PlatingFoodAccessoryList accessoryList;
	private PlatingFoodAccessory[] _accessories;
	private PlatingFoodAccessory _currentAccessory;

	[Header("References")]
	public Transform stickerRootTransform;
	public Collider colliderRef;
	public Animation boxAnimationRef;
	public Animation lidAnimationRef;

	private STTouch _currentTouch;

	[NonSerialized] public PlatingFoodAccessoryManager accessoryManager;
	[NonSerialized] public AnimationCurveHub.Accessories curves;
	[NonSerialized] public AudioHubRestaurant.Presentation audioHub;
	
	/// <summary>
	/// -1 means nothing has been shown yet; CycleToNextAccessory adds one before use, so the first
	/// shown index is 0.
	/// </summary>
	private int _currentAccessoryIndex = -1;

	[Header("Animation")]
	public AnimationClip lidOpenClip;
	public AnimationClip touchPressClip;
	public AnimationClip touchReleaseClip;

	[Header("States")]
	private bool _isBoxOpen;

	/// <summary>
	/// Zero until OpenBoxWithDelay stamps the request time; Update treats zero as no request.
	/// </summary>
	private float _timeCalledToOpen;

	[Header("Settings")]
	public float openDelayTime = 0.1f;
	public float openBoxAudioPitch = 1;

	private void Start()
	{
		accessoryManager = (Game.Instance.stationManager.GetStation(StationType.PlatePresentation) as PlatingStation)
			.accessoryManager;
		curves = Game.Instance.animationCurveHub.accessories;
		audioHub = AudioHub.restaurant.presentation;

		_accessories = new PlatingFoodAccessory[accessoryList.accessoryPrefabs.Length];
		for (int i = 0; i < accessoryList.accessoryPrefabs.Length; i++)
		{
			var prefab = accessoryList.accessoryPrefabs[i];
			var instance = Instantiate(prefab, transform.position, prefab.transform.rotation);
			instance.transform.parent = transform;
			_accessories[i] = instance;
			instance.InitSticker(this, false);
		}

		if (accessoryList.randomStartingIndexes != null && accessoryList.randomStartingIndexes.Length > 0)
		{
			var startingIndex = accessoryList.randomStartingIndexes[
				UnityEngine.Random.Range(0, accessoryList.randomStartingIndexes.Length)];
			// Subtracting one cancels the increment in the first CycleToNextAccessory, so a drawn
			// value of 3 stores 2 and the box first shows _accessories[3].
			_currentAccessoryIndex = Mathf.Clamp(startingIndex - 1, -1, accessoryList.accessoryPrefabs.Length);
		}
	}

	private void Update()
	{
		// Opens once, after the delay has passed; _isBoxOpen stops later frames from opening the
		// box again.
		if (!_isBoxOpen && _timeCalledToOpen > 0 && Time.time > _timeCalledToOpen + openDelayTime)
		{
			OpenBox();
		}
	}

	public bool IsTouchingBox(STTouch touch)
	{
		// Tests only this box's collider, so other geometry in front of it does not block the hit;
		// the range is 100 units.
		if (colliderRef.Raycast(touch.ToRay(),out var hit,100f))
		{
			return true;
		}
		
		return false;
	}

	public void OnTouchBoxStart(STTouch touch)
	{
		// Touches on a closed box are ignored, so _currentTouch stays unset and the update and end
		// handlers return early for that touch.
		if (!_isBoxOpen)
		{
			return;
		}

		boxAnimationRef.CrossFade(touchPressClip.name, 0.1f);

		AudioManager.PlayEffect(audioHub.stickerBoxTouchDown, touch);

		_currentTouch = touch;
		_currentTouch.Used = true;
	}

	public void OnTouchBoxUpdate(STTouch touch)
	{
		if (_currentTouch != touch)
		{
			return;
		}

		if (_isBoxOpen && _currentAccessory != null && _currentAccessory.IsIdlingInBox())
		{
			// Distance is measured in fractions of screen width and height; e.g. on a 1000x2000
			// screen a 50 px horizontal move is 0.05, which does not yet exceed the threshold.
			float distance = Vector2.Distance(
				new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height),
				new Vector2(touch.StartPosition.x / Screen.width, touch.StartPosition.y / Screen.height));
			if (distance > 0.05f)
			{
				accessoryManager.StartDragAccessoryFromBox(touch, GetCurrentAccessoryInstance());

				// Drag handling now belongs to the manager, so this box stops tracking the touch.
				_currentTouch = null;
			}
		}
	}

	/// <summary>
	/// Passing cycleStickers as false plays the release feedback without swapping the shown
	/// accessory; GetCurrentAccessoryInstance does this after pulling the accessory out.
	/// </summary>
	public void OnTouchBoxEnd(STTouch touch, bool cycleStickers = true)
	{
		if (_currentTouch != touch)
		{
			return;
		}

		if (!_isBoxOpen)
		{
			return;
		}

		boxAnimationRef.CrossFade(touchReleaseClip.name, 0.1f);

		AudioManager.PlayEffect(audioHub.stickerBoxTouchDownRelease, touch);

		// Only a release still over the box counts as a tap; releasing elsewhere just ends the
		// press.
		if (IsTouchingBox(_currentTouch))
		{
			if (cycleStickers)
			{
				ThrowCurrentAccessory();
				CycleToNextAccessory();
				AppearCurrentAccessoryStart();
				Tracking.stickers++;
			}
		}

		_currentTouch = null;
	}

	public void OpenBoxWithDelay()
	{
		_timeCalledToOpen = Time.time;
	}

	private void OpenBox()
	{
		lidAnimationRef.Play(lidOpenClip.name);
		_isBoxOpen = true;

		AudioManager.PlayEffect(audioHub.stickerBoxLidOpen, transform.position, 1, openBoxAudioPitch);
		
		CycleToNextAccessory();
		// A delay of half the lid clip length lets the accessory appear while the lid is still
		// opening.
		AppearCurrentAccessoryStart(lidOpenClip.length * 0.5f);
	}

	private void CycleToNextAccessory()
	{
		// Wraps to 0 after the last accessory; e.g. with 4 accessories, index 3 becomes 0.
		_currentAccessoryIndex = (_currentAccessoryIndex + 1) % _accessories.Length;
		_currentAccessory = _accessories[_currentAccessoryIndex];
	}

	private void AppearCurrentAccessoryStart(float waitTime = 0)
	{
		if (_currentAccessory == null)
		{
			return;
		}

		_currentAccessory.Appear(waitTime);
	}

	private void ThrowCurrentAccessory()
	{
		_currentAccessory.Disappear(false);
	}

	/// <summary>
	/// Clones the shown accessory as a separate instance for dragging and hides the box copy at
	/// once. It then ends any active box press without cycling, and returns null if nothing is
	/// shown.
	/// </summary>
	public PlatingFoodAccessory GetCurrentAccessoryInstance()
	{
		if (_currentAccessory == null)
		{
			return null;
		}

		var instance = Instantiate(_currentAccessory, _currentAccessory.transform.position,
			_currentAccessory.transform.rotation);
		instance.InitSticker(this, true);
		instance.isInstance = true;
		
		_currentAccessory.DisappearImmediate();

		if (_currentTouch != null)
		{
			OnTouchBoxEnd(_currentTouch, false);
		}

		return instance;
	}

	public void AppearCurrentAccessoryAgain()
	{
		AppearCurrentAccessoryStart(0.2f);
	}
	
	public void AppearNextAccessory()
	{
		CycleToNextAccessory();
		AppearCurrentAccessoryStart(0.2f);
	}
}
