/*
 * A tool GUI button that selects a station. A press selects the tool, keeps the touch and starts
 * hovering, which plays the activate animation, selection sounds and a short timed loop. On each
 * station update a held touch is ray-tested against the collider, so dragging off ends the hover
 * and dragging back on starts it again. Releasing while still hovered asks the current
 * FoodPreparationStation to select this station and prepares the last-touched food for the
 * transition. Station end clears the touch and hover, disables the collider and fades out the
 * selection sounds.
 */
using UnityEngine;

public class ToolGUISelectStation : ToolGUI
{
	/* 
	 * A GUI for selecting stations that hovers when the press is down (similar
	 * to the ToolGUISelect.
	 * 
	 */

	[Header("Configuration")]
	public StationType stationType;

	[Header("References")]
	public Transform zoomTargetPivot;

	public Transform foodSpawnTransform;

	public Animation animation;
	public Animation localMeshAnimation;

	// Cache.
	private FoodManager _foodManager;

	// Audio
	[Header("Audio")]
	public SAEffect selectionEffect;
	public SAEffect secondarySelectionEffect;
	public SAEffect closingEffect;
	public SALoop timedEffectLoop;
	public float effectLoopTime = 0.5f;
	private SASource _timedEffectLoopSource;
	/// <summary>
	/// Set on hover start; the timed loop is kept playing for effectLoopTime seconds after it.
	/// </summary>
	private float _effectLoopStartingTime;


	// Selection effect id so this sound effect can be faded out.
	// -1 (or lower) means not valid anymore.
	private int _selectionEffectID = -1;
	/// <summary>
	/// Same -1 convention as above; stays -1 while secondarySelectionEffect is null.
	/// </summary>
	private int _secondarySelectionEffectID = -1;

	/// <summary>
	/// The touch kept from the press and polled by OnStationUpdate; cleared on release, on a seen
	/// Release state or at station end.
	/// </summary>
	private STTouch _touch;

	private bool _isHovered = false;


	public override void Setup()
	{
		base.Setup();

		kf = Game.Instance.stationManager;

		_foodManager = Game.Instance.foodManager;

	}

	public override void OnStationStart()
	{
		base.OnStationStart ();
		touchCollider.enabled = true;
	}

	// Called when a station is ended.
	public override void OnStationEnd() 
	{
		base.OnStationEnd();

		if (_touch != null)
		{
			_touch = null;	
		}

		// Only clears the hover flag; the animation and sounds are not touched here.
		OnHoverEnd();

		touchCollider.enabled = false;


		// The IDs are not reset to -1 after fading, so a later hover start still stops them by
		// these IDs before replaying.
		if (_selectionEffectID > -1)
		{
			
			SimplyAudio.Instance.FadeOutEffectByPlayId( _selectionEffectID, 0.3f );
		}

		if (_secondarySelectionEffectID > -1)
		{
			SimplyAudio.Instance.FadeOutEffectByPlayId( _secondarySelectionEffectID, 0.3f );
		}
	}

	public override void OnStationUpdate()
	{
		base.OnStationUpdate ();

		if (_touch != null)
		{
			// While held, hover follows whether the touch ray still hits the collider; re-entering
			// replays the animation and sounds because OnHoverStart runs again once _isHovered is
			// false.
			if (_touch.State == STTouchState.Hold)
			{
				if (IsInterestedInTouchRay(_touch.ToRay()) )
				{
					OnHoverStart();
				}
				else
				{
					OnHoverEnd ();
				}
			}
			// If there's a released touch, but the station didn't update touch release.
			// Ignore touch checking in order to prevent station transition on Release.
			else if (_touch.State == STTouchState.Release)
			{
				_touch = null;
			}
		}

		// PlayLoop is called on each update inside the window; for example, a hover at t=10 with
		// effectLoopTime 0.5 keeps calling it until t=10.5, and after that it is no longer called.
		if (timedEffectLoop != null && Time.time < _effectLoopStartingTime + effectLoopTime)
		{
			_timedEffectLoopSource = 
				AudioManager.PlayLoop (
					timedEffectLoop, 
					_timedEffectLoopSource, 
					transform,
					1.0f,
					float.MinValue);
		}
	}

	public override void PressOnToolGUI(STTouch touch = null)
	{

		base.PressOnToolGUI(touch);
		// Stored after the base call has already asked ToolManager to select this GUI's tool type.
		_touch = touch;
		OnHoverStart();
	}

	public override void ReleaseOnToolGUI(STTouch touch = null)
	{
		base.ReleaseOnToolGUI(touch);

		_touch = null;

		// Selects only if the touch ended while hovering this collider and the touch system is not
		// releasing all touches at once.
		if (_isHovered && ! SimplyTouch.Instance.IsReleasingTouches)
		{ 
			// A null food makes OnHoverSelect fall back to the last food the player touched.
			OnHoverSelect(null);
		}
	}


	/// <summary>
	/// Hands this GUI to the current station, which must be a FoodPreparationStation.
	/// </summary>
	private void Select()
	{
		(kf.station as FoodPreparationStation).SelectStation ( this );
	}

	public void OnHoverStart()
	{
		if (! _isHovered)
		{ 
			_isHovered = true;

			// If an animation is already running, cross-fade into activate at once; otherwise play
			// it directly.
			if (localMeshAnimation.isPlaying)
			{
				// Play queued, to match tool select animations.
				localMeshAnimation.CrossFadeQueued(
					"activate",
					0.15f,
					QueueMode.PlayNow);
			}
			else
			{
				localMeshAnimation.Play("activate");
			}



			// Sounds.
			if (_selectionEffectID > -1)
			{
				// Stops the previous instance before replaying, so repeated hovers do not stack
				// the same sound.
				SimplyAudio.Instance.StopEffectByPlayId(_selectionEffectID);
			}

			_selectionEffectID = AudioManager.PlayEffect(
				selectionEffect,
				transform,
				-1.0f,
				-1.0f).PlayID;



			if (secondarySelectionEffect != null)
			{ 
				if (_secondarySelectionEffectID > -1)
				{
					SimplyAudio.Instance.StopEffectByPlayId( _secondarySelectionEffectID );
				}
				_secondarySelectionEffectID = AudioManager.PlayEffect(
					secondarySelectionEffect,
					transform,
					-1.0f,
					-1.0f).PlayID;
			}

			if (timedEffectLoop != null)
			{
				_effectLoopStartingTime = Time.time;
			}
		}

	}

	public void OnHoverEnd()
	{
		if (_isHovered)
		{ 
			_isHovered = false;
		}
	}

	public void OnHoverSelect(FoodInstance selectionFood = null)
	{
		bool hasSelectionFood = selectionFood != null;

		// With no food given, the last-interacted food is used; with a given food that has no
		// scene object yet, its tray food is first moved into the scene.
		if (! hasSelectionFood)
		{
			var food = _foodManager.GetLastInteractedFood();
			if (food != null)
			{
				selectionFood = food.foodInstance;
			}
		}
		else if (selectionFood.foodGameObject == null)
		{
			_foodManager.PassTrayFoodToScene(selectionFood.trayFood, true, true, false, false);
		}

		if (selectionFood != null)
		{
			// hasSelectionFood tells the food manager whether the food was passed in explicitly or
			// picked as the last-interacted one.
			_foodManager.PrepareFoodForStationTransition(selectionFood.foodGameObject, hasSelectionFood);
		}

		Select();

		// Reset state.
		OnHoverEnd();
	}

	/// <summary>
	/// Plays the close animation and closing sound without changing hover or touch state.
	/// </summary>
	public void Remind()
	{
		localMeshAnimation.Play("close");

		AudioManager.PlayEffect(
			closingEffect,
			transform,
			-1.0f,
			-1.0f);
	}

	public bool IsHovered()
	{
		return _isHovered;
	}

}
