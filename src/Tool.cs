using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for touch-driven tools. Setup must run before OnTouch, Select or Deselect, since it creates
/// the touch list and tool action they use without null checks.
/// </summary>
public class Tool : MonoBehaviour
{
	// Types ------------------------------

	public enum CharacterAnimationTriggerType
	{
		None = 0,
		OneShot,
		Loop,
		Expression
	};

	/// <summary>
	/// Per-frame snapshot of the touch that drives sounds, trail and particles. Rebuilt only for
	/// the first held touch each frame.
	/// </summary>
	public class ToolAction
	{
		public STTouch touch;
		public float deltaTime;
		public float time;
		public Vector3 touchWorldPos;
		public Vector3 prevTouchWorldPos;
	}

	// Members ------------------------------------------------------------------

	// Editor

	[Header("Configuration")]
	public ToolType type;
	public bool multiTouchTool = false;
	public Transform interactionPlane;

	// Computed members.
	// The plane used for calculating the world surface location of the touch.
	private Plane _interactionPlane;

	// Cache
	protected CharacterManager _characterManager;
	protected FoodManager _foodManager;

	// Sounds
	[Header("Sounds")]
	public SAEffect toolActionSound;
	public SALoop toolActionLoopSound;
	public SAEffect toolSelectSound;
	/// <summary>
	/// Starts at 0, so the first select sound plays once Time.time passes 0.8 seconds.
	/// </summary>
	private float _lastToolSelectSoundTime = 0;
	protected bool _playedSelectSound = false;

	// Particles
	[Header("Particles")]
	public TrailRenderer toolTrailPrefab;
	protected TrailRenderer _toolTrail;
	private bool _trailPositionInitialSet = false;
	protected ParticleEffectsManager _particleEffectsManager;

	public ParticleSystem actionLoopParticleSystemPrefab;
	protected ToolParticleSystem _actionLoopParticleSystem;

	public ParticleSystem actionParticleSystemPrefab;
	protected ToolParticleSystem _actionParticleSystem;


	// Computed --

	protected ToolAction _toolAction;

	// Keep track of the last used touch, which should be the most recent one added.
	private STTouch _lastUsedTouch;
	/// <summary>
	/// Set when a different touch starts driving the tool, so the trail is cleared instead of
	/// sliding across from the old touch.
	/// </summary>
	private bool _changedUsedTouch = false;
	private float _lastTouchStartTime = 0;
	protected List<STTouch> _toolTouches;

	// Set at random in every receiving of touches to use as an in-shader variable to
	// affect different portions of the shader through time.
	protected float _perFrameRandom01;

	protected SimplyAudio _simplyAudio;
	protected SASource _soundSource;

	// Sound
	[System.NonSerialized]
	protected float _soundPitch = 1.0f;

	[System.NonSerialized]
	protected bool _triggerActionSound = false;

	[System.NonSerialized]
	protected CharacterAnimationTriggerType _triggerCharacterAnimationType = CharacterAnimationTriggerType.None;

	[System.NonSerialized]
	protected float _animationReactionProbability = 1.0f;

	// From 0 to 1, changes the expression on a expression trigger type.
	[System.NonSerialized]
	protected float _animationExpressionMeter = 0.0f;

	/// <summary>
	/// Minimum gap in seconds between one-shot action sounds. At 0, a new one-shot can start as
	/// soon as the previous one is done.
	/// </summary>
	[System.NonSerialized]
	protected float _oneShotSoundPenaltyTime = 0.0f;

	[System.NonSerialized]
	protected float _lastTimePlayedOneShotSound = 0.0f;

	[System.NonSerialized]
	protected float _selectSoundPan = 0.0f;

	[System.NonSerialized]
	private AnimationCurve _touchLerpCurve = null;




	[System.NonSerialized]
	protected bool _isSelected = false;

	// Methods ------------------------------------------------------------------

	public void Setup()
	{
		// Setup can run again on the same tool, so every per-touch state is reset here, not only
		// in field initialisers.
		_soundSource = null;
		_toolAction = new ToolAction() ;
		_toolTouches = new List<STTouch>();
		_lastTimePlayedOneShotSound = 0.0f;
		_lastToolSelectSoundTime = 0;
		_lastUsedTouch = null;
		_changedUsedTouch = false;
		_triggerActionSound = false;
		_trailPositionInitialSet = false;

		if (interactionPlane == null)
		{
			// With no plane assigned, the tool's own transform defines the plane. Its forward
			// vector is the plane normal.
			interactionPlane = transform;
		}

		// Stored as a value Plane, so later moves of the transform have no effect until
		// SetInteractionPlane is called.
		_interactionPlane = new Plane(interactionPlane.forward, interactionPlane.position);

		_simplyAudio = SimplyAudio.Instance;

		// Tool trail.
		if (toolTrailPrefab != null)
		{
			_toolTrail = Utils.InstantiateAndParent(
				toolTrailPrefab.gameObject,
				Game.Instance.transform ).GetComponent<TrailRenderer>() as TrailRenderer;

			// The trail stays hidden until Select enables it.
			_toolTrail.enabled = false;
		}

		// Particle effects.
		_particleEffectsManager = Game.Instance.particleEffectsManager;

		if (actionLoopParticleSystemPrefab != null)
		{
			_actionLoopParticleSystem = _particleEffectsManager.InstantiateToolParticles( actionLoopParticleSystemPrefab);
		}

		if (actionParticleSystemPrefab != null)
		{
			_actionParticleSystem = _particleEffectsManager.InstantiateToolParticles(actionParticleSystemPrefab);
		}

		// Cache
		_foodManager = Game.Instance.foodManager;
		_characterManager = Game.Instance.characterManager;

		// Animation curve
		_touchLerpCurve = Game.Instance.animationCurveHub.tools.touchLerpCurve;

		// Init runs last, after the caches it may rely on are filled.
		Init();
	}

	public virtual void LateSetup()
	{

	}

	// Only called when the station is enabled and all tools have been setup.
	public virtual void Init()
	{
		_isSelected = false;
	}

	public virtual void Unsetup()
	{
		// Clear any possible reference to a touch which otherwise will remain when
		// Unity reloads scripts.
		if (_toolAction != null)
		{ 
			_toolAction.touch = null;
		}
		_toolAction = null;

		// Clear any possible reference to a toolTrail which otherwise will remain when
		// Unity reloads scripts.
		_toolTrail = null;
		_actionParticleSystem = null;
		_actionLoopParticleSystem = null;

		_toolTouches = null;
		_simplyAudio = null;
	}

	public STTouch GetUsedTouch()
	{
		return _toolAction.touch;
	}

	/*
	 * Main touch upate to call on each frame by the touch manager.
	 */
	public void OnTouch(List<STTouch>touches, float deltaTime)
	{
		bool triggeredThreadedUpdate = false;
		// Walks backwards so RemoveAt on released touches does not skip the next entry.
		for (var i=_toolTouches.Count-1; i>=0; --i)
		{
			STTouch touch = _toolTouches[i];

			switch (touch.State)
			{
			case STTouchState.Hold:
					// Force main thread update only right after touch start.
					OnThreadedTouchUpdate( touch, deltaTime, !triggeredThreadedUpdate );

					if (! triggeredThreadedUpdate)
						triggeredThreadedUpdate = true;

				break;
				case STTouchState.Release:
					_toolTouches.RemoveAt(i);

					// A single-touch tool ends its action only when its last touch lifts. A
					// multi-touch tool ends one for every touch.
					if (_toolTouches.Count == 0 || multiTouchTool)
						_OnTouchEnd( touch, deltaTime );

					break;
			}
		}

		for (var i=0; i<touches.Count; ++i)
		{
			STTouch touch = touches[i];

			if (IsInterestedInMultiTouch(touch))
			{
				touch.Used = true;
				_toolTouches.Add(touch);

				// For a single-touch tool, a second finger joins the list but does not start a new
				// action.
				if ( _toolTouches.Count == 1 || multiTouchTool)
					_OnTouchStart( touch, deltaTime );
			}
		}
	}

	// Used for when a station transition passes the touch to the tool, because,
	// its conditions were met.
	public void OnTouchPassedFromElsewhere( STTouch touch, float deltaTime )
	{
		// Rejected if a single-touch tool already holds a touch. The touch is then not marked
		// Used.
		if (_toolTouches.Count == 0 || multiTouchTool)
		{
			touch.Used = true;
			_toolTouches.Add(touch);

			_OnTouchStart( touch, deltaTime );
		}
	}

	public virtual bool IsInterestedInReceivingTouchFromStation(STTouch touch)
	{
		return false;
	}

	public virtual bool IsInterestedInMultiTouch(STTouch touch)
	{
		// Only fresh presses that no higher-priority handler has claimed.
		return ! touch.Used && touch.State == STTouchState.Press;
	}

	private void UpdateToolActionInfo( STTouch touch, float deltaTime )
	{
		_perFrameRandom01 = Random.Range(0.0f, 1.0f);

		_toolAction.touchWorldPos = ScreenToWorldPos(touch.Position);
		_toolAction.prevTouchWorldPos = ScreenToWorldPos(touch.PrevPosition);

		_toolAction.deltaTime = deltaTime;
		_toolAction.time = Time.time;
		_toolAction.touch = touch;

		// Compares references, so the same STTouch object across frames counts as one continuous
		// touch.
		if (touch != _lastUsedTouch)
		{
			_lastUsedTouch = touch;
			_lastTouchStartTime = Game.unscaledTime;
			_changedUsedTouch = true;
		}
	}

	/// <summary>
	/// MainThreadUpdate runs after the subclass's OnTouchUpdate, so flags set in that update take
	/// effect the same frame.
	/// </summary>
	private void OnThreadedTouchUpdate(STTouch touch, float deltaTime, bool triggerUpdate)
	{
		if (triggerUpdate)
		{
			UpdateToolActionInfo(touch, deltaTime);
		}

		_OnTouchUpdate( touch, deltaTime );

		if (triggerUpdate)
		{
			MainThreadUpdate( _toolAction );
		}
	}

	// Private implementation for common touch start logic for the base tool class.
	protected void _OnTouchStart(STTouch touch, float deltaTime)
	{
		UpdateToolActionInfo(touch, deltaTime);

		_trailPositionInitialSet = false;

		if (_actionLoopParticleSystem != null)
		{
			_actionLoopParticleSystem.Play();
		}

		OnTouchStart( touch );
	}

	protected void _OnTouchUpdate(STTouch touch, float deltaTime)
	{
		OnTouchUpdate( touch );
	}

	// Private implementation for common touch end logic for the base tool class.
	protected void _OnTouchEnd(STTouch touch, float deltaTime)
	{
		_trailPositionInitialSet = false;

		if (_actionLoopParticleSystem != null)
		{
			_actionLoopParticleSystem.Stop();
		}

		OnTouchEnd( touch );
		// Reset after OnTouchEnd, so a subclass can still read the meter while it handles the end.
		_animationExpressionMeter = 0.0f;
	}

	// Public implementation on touch events.
	public virtual void OnTouchStart( STTouch touch )
	{
	}

	public virtual void OnTouchUpdate( STTouch touch )
	{
		
	}

    public virtual void OnTouchEnd( STTouch touch )
    {
        
    }

	public virtual bool HasTouch() {
		return _toolTouches.Count > 0;
	}

	public virtual STTouch GetTouch(int index)
	{
		if ( index < _toolTouches.Count)
		{
			return _toolTouches[index];
		}
		return null;
	}

	public virtual void Select()
	{
		if (_toolTrail != null)
		{
			_toolTrail.enabled = true;
		}

		// Sound when selecting tool from the ToolGUI.
		if (_isSelected == false)
		{
			// Throttled to one select sound per 0.8 seconds, so repeated taps on the GUI do not
			// stack sounds.
			if (toolSelectSound != null && Time.time - _lastToolSelectSoundTime > 0.8f)
			{
				_lastToolSelectSoundTime = Time.time;
				_playedSelectSound = true;
				AudioManager.PlayEffect(toolSelectSound, _selectSoundPan);
			}
			_isSelected = true;
		}
		
	}

	public virtual void Deselect()
	{
		if (_toolTrail != null)
		{
			_toolTrail.enabled = false;
		}

		// If touching the display, force release touch.
		if (_toolTouches.Count > 0)
		{
			// Only the first touch is ended, even for multi-touch tools. The rest are dropped
			// without an end call.
			_OnTouchEnd(_toolTouches[0], Time.deltaTime);
			_toolTouches.Clear();
		}

		// Signal particle effects to be stopped.
		if (_actionLoopParticleSystem != null)
		{
			_actionLoopParticleSystem.Stop();
		}

		_animationReactionProbability = 1.0f;
		_isSelected = false;
	}

	public virtual void Release()
	{
		
	}

	public virtual void Disable()
	{
		
	}

	public virtual void Enable()
	{
		
	}

	public virtual void Tick()
	{
		
	}

	public virtual void SelectedTick()
	{

	}

	public virtual void SelectedLateTick()
	{
		
	}

	/// <summary>
	/// Consumes the trigger flags that subclasses set during touch updates. Sounds and reactions
	/// play only through here.
	/// </summary>
	protected void MainThreadUpdate(ToolAction action)
	{

		// Sound.
		if (_triggerActionSound)
		{
			if (toolActionSound != null)
			{ 
				// A one-shot runs to completion before another can start. _soundSource is cleared
				// once it reports done.
				if (_soundSource == null)
				{
					// Inside the penalty window the trigger is dropped, not delayed. With a 0.3
					// penalty, a trigger 0.2 seconds after the last play is lost.
					if (Time.time > _lastTimePlayedOneShotSound + _oneShotSoundPenaltyTime)
					{
						_soundSource = AudioManager.PlayEffect(
							toolActionSound,
							AudioManager.GetPan(_toolAction.touch.Position.x),
							pitch: _soundPitch );


						_lastTimePlayedOneShotSound = Time.time;

						if (_actionParticleSystem != null)
						{
							_actionParticleSystem.SetPosition(
								_particleEffectsManager.WorldPositionToParticlePlane(
									_toolAction.touchWorldPos, _interactionPlane) );

							_actionParticleSystem.Emit(1);

						}
					}
					else
					{
						// Dropped rather than retried.
						_triggerActionSound = false;
					}
				}
				// If one shot was played, check when it's done to reset variables.
				else if (_soundSource.IsDone())
				{
					_triggerActionSound = false;
					_soundSource = null;
				}
			} 
			else if (toolActionLoopSound != null)
			{
				if (_toolAction != null && _toolAction.touch != null)
				{
					// The current source is passed back in, so the loop keeps playing on it and
					// only pan and pitch change.
					_soundSource = AudioManager.PlayLoop(
						toolActionLoopSound,
						_soundSource,
						AudioManager.GetPan(_toolAction.touch.Position.x),
						volumeMultiplier: 1f, pitch: _soundPitch);
				}
			}
			else
			{
				_triggerActionSound = false;
			}
		}
		else
		{
			// Clearing the trigger releases the reference to the loop source. Whether the loop
			// stops depends on AudioManager.
			_soundSource = null;
		}

		// Character reaction.
		if (_triggerCharacterAnimationType != CharacterAnimationTriggerType.None)
		{
			if (_triggerCharacterAnimationType == CharacterAnimationTriggerType.OneShot)
			{
				_characterManager.ToolReaction(type, _animationReactionProbability);
			}
			else if (_triggerCharacterAnimationType == CharacterAnimationTriggerType.Loop)
			{
				_characterManager.ToolReactionLoop(type);
			}
			else if (_triggerCharacterAnimationType == CharacterAnimationTriggerType.Expression)
			{
				// The meter splits at 0.5. For example, 0.49 gives Small and 0.5 gives
				// Big.
				_characterManager.ToolReactionExpression(_animationExpressionMeter < 0.5f
					? CharacterReactionExpression.Small
					: CharacterReactionExpression.Big);
			}

			// Reactions are one per trigger. A subclass must set the type again to react again.
			_triggerCharacterAnimationType = CharacterAnimationTriggerType.None;
			_animationExpressionMeter = 0.0f;
		}


		// Tool trail.
		if (_toolTrail != null)
		{
		
			Vector3 lookAtPosTouchSpace = _particleEffectsManager.WorldPositionToParticlePlane(
				action.touchWorldPos, _interactionPlane);

			if (!_trailPositionInitialSet || _changedUsedTouch)
			{
				_toolTrail.Clear();
				// Snaps to the new touch so the trail does not draw a streak from the previous
				// position.
				_toolTrail.transform.position = lookAtPosTouchSpace;
			}

			// Follow speed scales with the curve evaluated at the seconds since this touch began,
			// letting the trail ease in after a touch starts.
			_toolTrail.transform.position = Vector3.Slerp(_toolTrail.transform.position,
				lookAtPosTouchSpace,
				Game.unscaledDeltaTime * _touchLerpCurve.Evaluate(Game.unscaledTime - _lastTouchStartTime));

		}

		// Tool particle effect.
		if (_actionLoopParticleSystem != null)
		{
			Vector3 lookAtPosTouchSpace = _particleEffectsManager.WorldPositionToParticlePlane(
				action.touchWorldPos, _interactionPlane);

			// Only set position immediatly on touche start, otherwise, interpolate.
			if (! _trailPositionInitialSet)
			{
				_actionLoopParticleSystem.SetPosition(lookAtPosTouchSpace);
			}

			_actionLoopParticleSystem.SetPosition(
				Vector3.Slerp(_actionLoopParticleSystem.GetPosition(), lookAtPosTouchSpace, Time.deltaTime * 40.0f ));

		}

		_trailPositionInitialSet = true;
		_changedUsedTouch = false;
	}

	protected Vector3 ScreenToWorldPos(Vector3 screenPosition)
	{
		Ray ray = SimplyTouch.Instance.MainCamera.ScreenPointToRay(screenPosition);

		float enter;
		// The hit distance is used as returned. A ray parallel to the plane gives 0, so the point
		// falls at the camera ray origin.
		_interactionPlane.Raycast(ray, out enter);

		//The raycast point in world coordinates.
		return ray.GetPoint(enter);
	}

	public void SetInteractionPlane( Transform transform )
	{
		_interactionPlane = new Plane(transform.forward, transform.position);
	}
}
