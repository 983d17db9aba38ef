/*
 * Animates a food extruder's face and body from the state of the shaper tool. While at a station,
 * each Tick runs OnStationUpdate, which detects shape and food-count changes, derives one mood
 * state (Idle, Sleeping, Happy, Extruding, NoFood and so on) and broadcasts changes and updates to
 * the nested parts through the list that LateSetup builds, so LateSetup must run before any
 * station, collision or state call. The parts read shared extruder fields such as _state and
 * _stateTime and call one another directly: Mouth drives Body's twist and scale wobbles, Lights
 * opens the Eyes and lights the Buttons at the end of waking, and Eyes prompts the user by
 * glancing at the buttons after a stretch with no interaction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShapeMachineExtruder : ShapeToolGUI
{
	/// <summary>
	/// Each part field is passed by ref to the base helper, so the helper assigns the serialized
	/// field itself.
	/// </summary>
	public override void Init()
	{
		base.Init();
		base.InitSubComponent<ShapeMachineExtruder.Mouth>(ref this.mouth);
		base.InitSubComponent<ShapeMachineExtruder.Body>(ref this.body);
		base.InitSubComponent<ShapeMachineExtruder.Eyes>(ref this.eyes);
		base.InitSubComponent<ShapeMachineExtruder.Lights>(ref this.lights);
		base.InitSubComponent<ShapeMachineExtruder.Buttons>(ref this.buttons);
		base.InitSubComponent<ShapeMachineExtruder.Sounds>(ref this.sounds);
	}

	public override void LateSetup()
	{
		base.LateSetup();
		// Rebuilds the broadcast list from scratch on each call. The as-cast drops components that
		// are not ShapeMachineSubComponent, so only those receive collision, station and state
		// callbacks. Until this runs the list is null, and SetState checks for that.
		this._shapeMachineSubComponents = new List<ShapeMachineExtruder.ShapeMachineSubComponent>();
		for (int i = 0; i < this.components.Count; i++)
		{
			ShapeMachineExtruder.ShapeMachineSubComponent shapeMachineSubComponent = this.components[i] as ShapeMachineExtruder.ShapeMachineSubComponent;
			if (null != shapeMachineSubComponent)
			{
				this._shapeMachineSubComponents.Add(shapeMachineSubComponent);
			}
		}
	}

	public override void Tick()
	{
		base.Tick();
		// OnStationStart sets this flag and OnStationEnd clears it, each after notifying the
		// parts, so OnStationUpdate runs only while at a station.
		if (this._atStation)
		{
			this.OnStationUpdate();
		}
	}

	/// <summary>
	/// Tests the ray against each button's world-space collider bounds, which is an axis-aligned
	/// box rather than the exact collider shape. It stops at the first hit, and returns false when
	/// there are no buttons.
	/// </summary>
	public bool ButtonsIntersectsRay(Ray ray)
	{
		for (int i = 0; i < this.buttons.buttons.Length; i++)
		{
			if (this.buttons.buttons[i].touchCollider.bounds.IntersectRay(ray))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Forwards the collision to every part. Of the parts in this file, only Body overrides
	/// OnCollision, which starts its food-impact wobble.
	/// </summary>
	public void OnCollision(Collision2D collision)
	{
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnCollision(collision);
		}
	}

	public override void OnStationStart()
	{
		base.OnStationStart();
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnStationStart();
		}
		this._atStation = true;
	}

	public void OnStationUpdate()
	{
		// Change detection runs before the state rules, so a food-count change can set Happy or
		// Wink before the rules below read _state.
		bool isShowingNoFood = this.noFoodIndication.IsShowing();
		bool hasFood = this.shaperTool.shapeMachine.HasFood();
		// True only when the flag is showing while the machine has food. The flag is hidden here
		// but never shown; Eye.Tick shows it when the eyes finish opening after sleep.
		if (isShowingNoFood != hasFood && isShowingNoFood)
		{
			this.noFoodIndication.Hide();
		}
		FoodExtrusionShapeInfo selectedShape = this.shaperTool.GetSelectedShape();
		// Compared against the shape last reported. OnShapeChange stores the new one, so each
		// change is reported only once.
		if (selectedShape != this._nozzleShape)
		{
			this.OnShapeChange(this._nozzleShape, selectedShape);
		}
		int foodCount = this.shaperTool.shapeMachine.GetFoodCount();
		// _foodPieces starts at 0, so the first update that has food reports a change from 0. For
		// example, 3 pieces calls OnFoodCountChanged(0, 3).
		if (foodCount != this._foodPieces)
		{
			this.OnFoodCountChanged(this._foodPieces, foodCount);
			this._foodPieces = foodCount;
		}
		// Counts up from the last SetState, which resets it to 0. Lights.SleepUpdate reads it so
		// the sleeping curves replay from the start of each Sleeping period.
		if (this._state != ShapeMachineExtruder.ShapeMachineState.None)
		{
			this._stateTime += Game.deltaTime;
		}
		// While the tool is shaping, the state follows extrusion progress. SetState ignores
		// repeats, so calling it every update has no effect after the first call.
		if (this.shaperTool.IsShaping())
		{
			if (this.shaperTool.HasFullyExtruded())
			{
				this.SetState(ShapeMachineExtruder.ShapeMachineState.Extruded);
			}
			else
			{
				this.SetState(ShapeMachineExtruder.ShapeMachineState.Extruding);
			}
		}
		else
		{
			// Leaving extrusion always passes through Happy first. That restarts _startStateTime,
			// so the hold check just below keeps Happy for the next 0.9 seconds.
			if (this._state == ShapeMachineExtruder.ShapeMachineState.Extruding || this._state == ShapeMachineExtruder.ShapeMachineState.Extruded)
			{
				this.SetState(ShapeMachineExtruder.ShapeMachineState.Happy);
			}
			bool isHoldingState = false;
			if (this._state == ShapeMachineExtruder.ShapeMachineState.Happy || this._state == ShapeMachineExtruder.ShapeMachineState.Wink)
			{
				// Happy and Wink are held while less than 0.9 seconds have passed since
				// _startStateTime. This stops a food reaction from being replaced by Idle on the
				// very next update.
				isHoldingState = (Time.time - this._startStateTime < 0.9f);
			}
			if (!isHoldingState)
			{
				// The fallback order is: any food gives Idle; no food while the shape machine
				// reports shaping gives NoFood; otherwise Sleeping. The IsShaping here belongs to
				// shapeMachine, not to shaperTool as above.
				if (this.shaperTool.shapeMachine.HasFood())
				{
					this.SetState(ShapeMachineExtruder.ShapeMachineState.Idle);
				}
				else if (this.shaperTool.shapeMachine.IsShaping())
				{
					this.SetState(ShapeMachineExtruder.ShapeMachineState.NoFood);
				}
				else
				{
					this.SetState(ShapeMachineExtruder.ShapeMachineState.Sleeping);
				}
			}
		}
		// The parts update after the state is settled, so they read this update's _state.
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnStationUpdate();
		}
	}

	public override void OnStationEnd()
	{
		base.OnStationEnd();
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnStationEnd();
		}
		this._atStation = false;
	}

	public override void LateTick()
	{
		// Places the shape mesh at the mouth's extrusion pivot. LookRotation aims the mesh along
		// the pivot's forward axis with world up. The base rotation is the pivot rotation turned a
		// further 90 degrees about its local z axis.
		Quaternion rotation = Quaternion.LookRotation(this.mouth.extrusionPivot.forward, Vector3.up);
		this.shaperTool.shapeMesh.transform.SetPositionAndRotation(this.mouth.extrusionPivot.position, rotation);
		this.shaperTool.shapeMesh.SetBaseRotation(this.mouth.extrusionPivot.rotation * Quaternion.Euler(0f, 0f, 90f));
	}

	private void OnFoodCountChanged(int prevFoodCount, int foodCount)
	{
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnFoodCountChanged(prevFoodCount, foodCount);
		}
		// Runs after the parts hear of the change. Only an Idle machine reacts, and only to a
		// non-zero count: more than 5 pieces gives Wink and 1 to 5 gives Happy. Only the new count
		// matters, so going from 7 down to 6 also winks, while dropping to 0 causes no reaction
		// here.
		if (foodCount > 0 && this._state == ShapeMachineExtruder.ShapeMachineState.Idle)
		{
			if (foodCount > 5)
			{
				this.SetState(ShapeMachineExtruder.ShapeMachineState.Wink);
			}
			else
			{
				this.SetState(ShapeMachineExtruder.ShapeMachineState.Happy);
			}
		}
	}

	private void OnShapeChange(FoodExtrusionShapeInfo prevShape, FoodExtrusionShapeInfo newShape)
	{
		// The shape is stored before the parts are notified. Mouth and Body start their retract
		// animations from OnShapeChanged.
		this._nozzleShape = newShape;
		for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
		{
			this._shapeMachineSubComponents[i].OnShapeChanged(prevShape, newShape);
		}
	}

	private void SetState(ShapeMachineExtruder.ShapeMachineState state)
	{
		// Parts receive (old, new) before _state is overwritten, so inside their SetState the
		// extruder's _state still holds the old value. Nothing happens while the list is unbuilt
		// or the state is unchanged, so repeated calls neither notify again nor reset the two
		// timers.
		if (null != this._shapeMachineSubComponents && this._state != state)
		{
			for (int i = 0; i < this._shapeMachineSubComponents.Count; i++)
			{
				this._shapeMachineSubComponents[i].SetState(this._state, state);
			}
			this._state = state;
			this._stateTime = 0f;
			this._startStateTime = Game.time;
		}
	}

	/// <summary>
	/// These part instances are created in Init. Parts reach their siblings through these fields,
	/// for example Lights to eyes and buttons, and Mouth to body.
	/// </summary>
	[Header("Components")]
	public ShapeMachineExtruder.Mouth mouth;

	public ShapeMachineExtruder.Body body;

	public ShapeMachineExtruder.Eyes eyes;

	public ShapeMachineExtruder.Lights lights;

	public ShapeMachineExtruder.Buttons buttons;

	public ShapeMachineExtruder.Sounds sounds;

	/// <summary>
	/// Hidden by OnStationUpdate when food is present, and shown by Eye.Tick when the eyes open
	/// after sleep.
	/// </summary>
	[Header("References")]
	public ShapePanelFlagButton noFoodIndication;

	[Header("States")]
	public ShapeMachineExtruder.ShapeMachineState shapeMachineState;

	/// <summary>
	/// Built by LateSetup; null before it runs.
	/// </summary>
	private List<ShapeMachineExtruder.ShapeMachineSubComponent> _shapeMachineSubComponents;

	/// <summary>
	/// The current mood. It starts at None, which the first SetState replaces. Parts read it
	/// directly.
	/// </summary>
	private ShapeMachineExtruder.ShapeMachineState _state;

	/// <summary>
	/// Game.time when _state last changed, used for the 0.9 second Happy/Wink hold.
	/// </summary>
	private float _startStateTime;

	private float _stateTime;

	private bool _atStation;

	/// <summary>
	/// The last food count reported to the parts.
	/// </summary>
	private int _foodPieces;

	private FoodExtrusionShapeInfo _nozzleShape;

	/// <summary>
	/// Eye.SetEyeState activates the pupil child at (state - Idle), so the order from Idle onward
	/// must match the child order. Idle is child 0, Sleeping is 1, Happy is 2, and so on up to Wink
	/// at 7.
	/// </summary>
	public enum ShapeMachineState
	{
		None,
		Idle,
		Sleeping,
		Happy,
		Extruding,
		Extruded,
		NoFood,
		Blink,
		Wink
	}

	/// <summary>
	/// Base for the extruder's parts. Setup stores the master as the extruder, and every hook here
	/// is an empty virtual, so each part overrides only the events it needs.
	/// </summary>
	public class ShapeMachineSubComponent : SubComponent
	{
		public override void Setup()
		{
			base.Setup();
			// This is null if the master is not a ShapeMachineExtruder. Subclasses use _extruder
			// without a check, so a part must belong to an extruder.
			this._extruder = (this.master as ShapeMachineExtruder);
		}

		public virtual void OnShapeChanged(FoodExtrusionShapeInfo prevShape, FoodExtrusionShapeInfo shape)
		{
		}

		public virtual void OnFoodCountChanged(int prevCount, int foodCount)
		{
		}

		public virtual void OnCollision(Collision2D collision)
		{
		}

		public virtual void SetState(ShapeMachineExtruder.ShapeMachineState prevState, ShapeMachineExtruder.ShapeMachineState state)
		{
		}

		public virtual void OnStationStart()
		{
		}

		public virtual void OnStationUpdate()
		{
		}

		public virtual void OnStationEnd()
		{
		}

		protected ShapeMachineExtruder _extruder;
	}

	/// <summary>
	/// Plays one audio effect per state change, taken from the first entry of sounds whose state
	/// matches the new state.
	/// </summary>
	[Serializable]
	public class Sounds : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public override void SetState(ShapeMachineExtruder.ShapeMachineState prevState, ShapeMachineExtruder.ShapeMachineState state)
		{
			base.SetState(prevState, state);
			if (this.playSounds)
			{
				SAEffect effect = this.GetEffect(state);
				// When no entry matches, nothing is faded or played, so the previous effect
				// carries on into the new state. When one matches, the last started effect is
				// faded over 0.1 s by its stored play ID, so state sounds replace each other
				// rather than stack.
				if (null != effect)
				{
					SingleBehaviour<SimplyAudio>.Instance.FadeOutEffectByPlayId(this._effectID, 0.1f);
					SASource source = AudioManager.PlayEffect(effect, this.machinePan, -1f, -1f);
					// The play ID is stored only when a source comes back, so a play that returns
					// nothing leaves the previous ID in place.
					if (null != source)
					{
						this._effectID = source.PlayID;
					}
				}
			}
		}

		/// <summary>
		/// A linear search in which the first match wins, so later entries for the same state are
		/// never used. Returns null when nothing matches.
		/// </summary>
		private SAEffect GetEffect(ShapeMachineExtruder.ShapeMachineState state)
		{
			for (int i = 0; i < this.sounds.Length; i++)
			{
				ShapeMachineExtruder.Sounds.Sound sound = this.sounds[i];
				if (sound.state == state)
				{
					return sound.effect;
				}
			}
			return null;
		}

		public bool playSounds;

		public ShapeMachineExtruder.Sounds.Sound[] sounds;

		public float machinePan = -0.5f;

		/// <summary>
		/// Play ID of the last started effect; 0 until one starts.
		/// </summary>
		private int _effectID;

		[Serializable]
		public class Sound
		{
			public ShapeMachineExtruder.ShapeMachineState state;

			public SAEffect effect;
		}
	}

	/// <summary>
	/// Buttons that all light at the end of the wake-up, then take turns lighting once per second
	/// while the machine stays Idle. Entering Sleeping switches all of them off.
	/// </summary>
	[Serializable]
	public class Buttons : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public override void Setup()
		{
			base.Setup();
			for (int i = 0; i < this.buttons.Length; i++)
			{
				this.master.InitPublicSubComponent<ShapeMachineExtruder.Button>(ref this.buttons[i]);
			}
		}

		/// <summary>
		/// Once TurnOn has set _buttonsOn, _startAlternateDelay counts down; it starts at 1 s and
		/// is reset to 2 s in any non-Idle state. When it crosses zero, Alternate arms
		/// _alternateTimer. Each time that timer crosses zero, the current button goes off, the
		/// index flips and the other button lights, and the timer rearms for 1 s. So 2 s after
		/// returning to Idle, the buttons start swapping every second.
		/// </summary>
		public override void OnStationUpdate()
		{
			if (this._buttonsOn)
			{
				if (this._startAlternateDelay >= 0f)
				{
					this._startAlternateDelay -= Time.deltaTime;
					if (this._startAlternateDelay < 0f)
					{
						this.Alternate();
					}
				}
				// Any non-Idle state pushes the restart delay back to 2 s. If a swap was pending,
				// it stops the alternation and relights every button.
				if (this._extruder._state != ShapeMachineExtruder.ShapeMachineState.Idle)
				{
					this._startAlternateDelay = 2f;
					if (this._alternateTimer > 0f)
					{
						this._alternateTimer = -1f;
						this.TurnOn();
					}
				}
				if (this._alternateTimer >= 0f)
				{
					this._alternateTimer -= Time.deltaTime;
					if (this._alternateTimer < 0f)
					{
						this.buttons[this._alternateIndex].TurnOff();
						// 1 - index toggles between 0 and 1, so only the first two buttons take
						// part.
						this._alternateIndex = 1 - this._alternateIndex;
						this.buttons[this._alternateIndex].TurnOn();
						this._alternateTimer = 1f;
					}
				}
			}
		}

		/// <summary>
		/// Sets the timer to 0, so the timer check later in the same OnStationUpdate performs the
		/// first swap.
		/// </summary>
		public void Alternate()
		{
			this._alternateTimer = 0f;
		}

		/// <summary>
		/// Lighting every button also enables the alternation in OnStationUpdate.
		/// </summary>
		public void TurnOn()
		{
			this._buttonsOn = true;
			for (int i = 0; i < this.buttons.Length; i++)
			{
				this.buttons[i].TurnOn();
			}
		}

		public void TurnOff()
		{
			this._buttonsOn = false;
			for (int i = 0; i < this.buttons.Length; i++)
			{
				this.buttons[i].TurnOff();
			}
		}

		/// <summary>
		/// Only Sleeping is handled. It turns every button off and disables alternation until the
		/// Lights wake-up calls TurnOn again.
		/// </summary>
		public override void SetState(ShapeMachineExtruder.ShapeMachineState prevState, ShapeMachineExtruder.ShapeMachineState state)
		{
			base.SetState(prevState, state);
			if (state == ShapeMachineExtruder.ShapeMachineState.Sleeping)
			{
				this.TurnOff();
			}
		}

		/// <summary>
		/// Needs at least two entries, because the alternation and the Lights wake-up both index 0
		/// and 1.
		/// </summary>
		public ShapeMachineExtruder.Button[] buttons;

		private int _alternateIndex;

		private float _alternateTimer;

		private bool _buttonsOn;

		private const float ALTERNATE_INTERVAL = 1f;

		private const float ALTERNATE_START_DELAY = 2f;

		private float _startAlternateDelay = 1f;
	}

	/// <summary>
	/// Shows one of two renderers. The touch collider is read by the extruder's
	/// ButtonsIntersectsRay.
	/// </summary>
	[Serializable]
	public class Button : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public void TurnOn()
		{
			this.onRenderer.gameObject.SetActive(true);
			this.offRenderer.gameObject.SetActive(false);
		}

		public void TurnOff()
		{
			this.onRenderer.gameObject.SetActive(false);
			this.offRenderer.gameObject.SetActive(true);
		}

		[Header("References")]
		public Renderer onRenderer;

		public Renderer offRenderer;

		public Collider touchCollider;
	}

	/// <summary>
	/// Animates the nozzle from the girth and twist shape properties using damped springs, and
	/// plays retract/appear and load/release pulses on shape changes and extrusion. Each spring
	/// bleeds off part of its speed (never more than all of it), accelerates toward its target in
	/// proportion to the gap, clamps its speed, then integrates.
	/// </summary>
	[Serializable]
	public class Mouth : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public override void Setup()
		{
			base.Setup();
			// Rest transforms are captured once. Rotation, scale and translation are rebuilt from
			// them on each update instead of building on the current transform.
			this._startRotation = this.rotationGroup.localRotation;
			this._startScale = this.scaleGroup.localScale;
			this._nozzleStartPosition = this.nozzleTransform.localPosition;
			this._screwStartScale = this.screwTransform.localScale;
			this._startPosition = this.translationGroup.localPosition;
			this._girthInfo = this._extruder.shaperTool.GetShapePropertyInfo(ShapeProperty.Girth);
			this._twistInfo = this._extruder.shaperTool.GetShapePropertyInfo(ShapeProperty.Twist);
			this._meshFilter = this.shapeNozzleTransform.GetComponentInChildren<MeshFilter>();
			this._shapeNozzleStartScale = this.shapeNozzleTransform.localScale;
			// The outline nozzle's appear scale starts at its rest x scale, so the first retract
			// multiplies the curve by the real size.
			this._reactionToShapeChangeNozzleShapeAppearScale = this._shapeNozzleStartScale.x;
			this._curves = RootBehaviour<Game>.Instance.animationCurveHub.shapeMachine;
			this._reactionToShapeChangeRetractAnimationDuration = this._curves.nozzleReactToShapeChangeRetractTimeCurve.Duration();
			this._reactionToShapeChangeAppearAnimationDuration = this._curves.nozzleReactToShapeChangeAppearTimeCurve.Duration();
			this._reactionToFullShapeReleaseAnimationDuration = this._curves.nozzleReactToFullShapeReleaseTimeCurve.Duration();
		}

		public override void OnStationUpdate()
		{
			// Twist spring. With damp 30 and a 0.016 s step, speed loses 48% per step, and
			// Mathf.Min(1, ...) keeps a long step from reversing its sign. Acceleration is the gap
			// to the twist value times the step times the factor, and speed is capped at 12 per
			// second.
			float delta = this._twistInfo.value - this._springTwistValue;
			float prevTwistValue = this._springTwistValue;
			this._springTwistSpeed -= this._springTwistSpeed * Mathf.Min(1f, this.nozzleTwistAnimationSpringDamp * Game.clampedSmoothDeltaTime);
			this._springTwistSpeed += delta * Game.clampedSmoothDeltaTime * this.nozzleTwistAnimationSpringFactor;
			float maxTwistSpeed = 12f;
			this._springTwistSpeed = Mathf.Clamp(this._springTwistSpeed, -maxTwistSpeed, maxTwistSpeed);
			this._springTwistValue += this._springTwistSpeed * Game.clampedSmoothDeltaTime;
			// Maps the sprung value to an angle about local z: 0 gives -90 degrees, 0.5 gives 0,
			// and 1 gives 90. LerpUnclamped lets spring overshoot turn past either end.
			Quaternion twistRotation = Quaternion.AngleAxis(Mathf.LerpUnclamped(-90f, 90f, this._springTwistValue), Vector3.forward);
			this.rotationGroup.localRotation = this._startRotation * twistRotation;
			// The change in this step is divided by 0.1 and clamped to [-1, 1], so a change of
			// 0.02 gives 0.2. ReactToTwist is called on every update with this value, so the
			// body's twist wobble tracks how fast the nozzle turns.
			float twistVelocity = Mathf.Clamp((this._springTwistValue - prevTwistValue) / 0.1f, -1f, 1f);
			this._extruder.body.ReactToTwist(twistVelocity);
			// Girth drives three values: a z offset from 0.01 down to -0.01; a nozzle scale
			// between nozzleMinScale and nozzleMaxScale (0.75 to 1.3 by default, so girth 0.5
			// gives 1.025); and a screw factor from 0.9 to 1.05.
			float girthOffset = Mathf.Lerp(0.01f, -0.01f, this._girthInfo.value);
			float targetScale = Mathf.Lerp(this.nozzleMinScale, this.nozzleMaxScale, this._girthInfo.value);
			float screwScaleFactor = Mathf.Lerp(0.9f, 1.05f, this._girthInfo.value);
			// The target itself is eased at a rate of 10 per second before the spring chases it,
			// which softens sudden girth jumps.
			this._scaleLerpedTarget = Mathf.Lerp(this._scaleLerpedTarget, targetScale, Game.deltaTime * 10f);
			targetScale = this._scaleLerpedTarget;
			delta = targetScale - this._scaleAnimationValue;
			this._scaleAnimationSpeed -= this._scaleAnimationSpeed * Mathf.Min(1f, this.nozzleScaleAnimationSpringDamp * Game.clampedSmoothDeltaTime);
			this._scaleAnimationSpeed += delta * Game.clampedSmoothDeltaTime * this.nozzleScaleAnimationSpringFactor;
			this._scaleAnimationSpeed = Mathf.Clamp(this._scaleAnimationSpeed, -this.nozzleScaleAnimationSpringMaxSpeed, this.nozzleScaleAnimationSpringMaxSpeed);
			this._scaleAnimationValue += this._scaleAnimationSpeed * Game.clampedSmoothDeltaTime;
			float clampedScale = Mathf.Clamp(this._scaleAnimationValue, this.nozzleMinScale, this.nozzleMaxScale);
			// Bounce at the scale limits. The overshoot becomes a speed back into range, the value
			// is set half that speed inside the limit, and the speed is then converted to per
			// second. For example, with a 0.75 minimum and a value of 0.74, speed becomes 0.01,
			// the value 0.755, and the speed 0.01 divided by the step.
			if (clampedScale != this._scaleAnimationValue)
			{
				this._scaleAnimationSpeed = clampedScale - this._scaleAnimationValue;
				this._scaleAnimationValue = clampedScale + this._scaleAnimationSpeed * 0.5f;
				this._scaleAnimationSpeed /= Game.clampedSmoothDeltaTime;
			}
			// A second, separately tuned spring chases the same target and drives only the z
			// scale, so depth lags or overshoots differently from width and height. Its speed is
			// clamped to 5 either way, and the spring is stopped at the range checks below.
			delta = targetScale - this._scaleYAnimationValue;
			this._scaleYAnimationSpeed -= this._scaleYAnimationSpeed * Mathf.Min(1f, this.nozzleScaleYAnimationSpringDamp * Game.clampedSmoothDeltaTime);
			this._scaleYAnimationSpeed += delta * Game.clampedSmoothDeltaTime * this.nozzleScaleYAnimationSpringFactor;
			this._scaleYAnimationSpeed = Mathf.Clamp(this._scaleYAnimationSpeed, -5f, 5f);
			this._scaleYAnimationValue += this._scaleYAnimationSpeed * Game.clampedSmoothDeltaTime;
			if (this._scaleYAnimationValue < 0.01f)
			{
				this._scaleYAnimationValue = 0.1f;
				this._scaleYAnimationSpeed = 0f;
			}
			else if (this._scaleYAnimationValue > 4f)
			{
				this._scaleYAnimationValue = 4f;
				this._scaleYAnimationSpeed = 0f;
			}
			// Scale from the previous update, kept to measure how far the scale moved in this
			// update for Body.ReactToScale.
			Vector3 localScale = this.scaleGroup.localScale;
			Vector3 scale = this._startScale;
			scale.x *= this._scaleAnimationValue;
			scale.y *= this._scaleAnimationValue;
			scale.z *= this._scaleYAnimationValue;
			// Retract phase, started by OnShapeChanged. The leftover appear scale from an
			// interrupted appear fades from full to zero across the retract duration, so
			// restarting mid-appear does not snap.
			if (this._reactionToShapeChangeRetractAnimationTime >= 0f)
			{
				this._reactionToShapeChangeRetractAnimationTime += Game.deltaTime;
				float retractTime = this._curves.nozzleReactToShapeChangeRetractTimeCurve.Evaluate(this._reactionToShapeChangeRetractAnimationTime);
				this._reactionToShapeChangeScale = this._curves.nozzleReactToShapeChangeRetractScaleCurve.EvaluateXXY(retractTime, 1f);
				float appearFade = Mathf.Lerp(1f, 0f, this._reactionToShapeChangeRetractAnimationTime / this._reactionToShapeChangeRetractAnimationDuration);
				this._reactionToShapeChangeScale += this._reactionToShapeAppearScale * appearFade;
				scale += this._reactionToShapeChangeScale;
				Vector3 shapeNozzleScale = this._shapeNozzleStartScale;
				// The shape outline nozzle follows the retract curve in x and y only, multiplied
				// by the size it had reached in the appear phase.
				this._reactionToShapeChangeNozzleShapeScale = this._curves.nozzleShapeReactToShapeChangeRetractScaleCurve.Evaluate(retractTime);
				float xyScale;
				shapeNozzleScale.y = (xyScale = this._reactionToShapeChangeNozzleShapeAppearScale * this._reactionToShapeChangeNozzleShapeScale);
				shapeNozzleScale.x = xyScale;
				this.shapeNozzleTransform.localScale = shapeNozzleScale;
				// At the end of the retract the appear phase begins, and the nozzle mesh is
				// swapped for the mesh of the shapeGroup child indexed by the selected shape's
				// shapeType; shapeType 2 uses child 2. The shape is read at this point, so changes
				// made during the retract collapse into one swap.
				if (this._reactionToShapeChangeRetractAnimationTime > this._reactionToShapeChangeRetractAnimationDuration)
				{
					this._reactionToShapeChangeRetractAnimationTime = -1f;
					this._reactionToShapeChangeAppearAnimationTime = 0f;
					FoodExtrusionShapeInfo selectedShape = this._extruder.shaperTool.GetSelectedShape();
					if (selectedShape != this._selectedShape)
					{
						this._selectedShape = selectedShape;
						int childIndex = (int)this._selectedShape.shapeType;
						Transform child = this.shapeGroup.GetChild(childIndex);
						this._meshFilter.sharedMesh = child.GetComponent<MeshFilter>().sharedMesh;
					}
				}
			}
			else if (this._reactionToShapeChangeAppearAnimationTime >= 0f)
			{
				// Appear phase. The final retract scale is multiplied by the appear curve. The
				// outline nozzle interpolates between its rest x scale (weight 0) and the last
				// retract scale (weight 1) by the appear curve. The phase ends after the cached
				// appear duration.
				this._reactionToShapeChangeAppearAnimationTime += Game.deltaTime;
				float appearTime = this._curves.nozzleReactToShapeChangeAppearTimeCurve.Evaluate(this._reactionToShapeChangeAppearAnimationTime);
				this._reactionToShapeAppearScale = Vector3.Scale(this._reactionToShapeChangeScale, this._curves.nozzleReactToShapeChangeAppearScaleCurve.EvaluateXXY(appearTime, 1f));
				scale += this._reactionToShapeAppearScale;
				Vector3 shapeNozzleScale = this._shapeNozzleStartScale;
				this._reactionToShapeChangeNozzleShapeAppearScale = Mathf.LerpUnclamped(this._shapeNozzleStartScale.x, this._reactionToShapeChangeNozzleShapeScale, this._curves.nozzleShapeReactToShapeChangeAppearScaleCurve.Evaluate(appearTime));
				float xyScale;
				shapeNozzleScale.y = (xyScale = this._reactionToShapeChangeNozzleShapeAppearScale);
				shapeNozzleScale.x = xyScale;
				this.shapeNozzleTransform.localScale = shapeNozzleScale;
				if (this._reactionToShapeChangeAppearAnimationTime > this._reactionToShapeChangeAppearAnimationDuration)
				{
					this._reactionToShapeChangeAppearAnimationTime = -1f;
				}
			}
			// Extrusion pulse. A load starts whenever the tool is shaping and neither load nor
			// release is running, and it holds while shaping continues. When shaping stops it
			// hands over to release, which scales the last load offset by the release curve, so
			// release starts from where load left off.
			if (this._reactionToFullShapeReleaseAnimationTime < 0f && this._reactionToFullShapeLoadAnimationTime < 0f && this._extruder.shaperTool.IsShaping())
			{
				this._reactionToFullShapeLoadAnimationTime = 0f;
			}
			if (this._reactionToFullShapeLoadAnimationTime >= 0f)
			{
				this._reactionToFullShapeLoadAnimationTime += Game.deltaTime;
				float loadTime = this._curves.nozzleReactToFullShapeLoadTimeCurve.Evaluate(this._reactionToFullShapeLoadAnimationTime);
				this._reactionToFullShapeLoadScale = this._curves.nozzleReactToFullShapeLoadScaleCurve.EvaluateXXY(loadTime, 1f);
				scale += this._reactionToFullShapeLoadScale;
				if (!this._extruder.shaperTool.IsShaping())
				{
					this._reactionToFullShapeReleaseAnimationTime = 0f;
					this._reactionToFullShapeLoadAnimationTime = -1f;
				}
			}
			else if (this._reactionToFullShapeReleaseAnimationTime >= 0f)
			{
				this._reactionToFullShapeReleaseAnimationTime += Game.deltaTime;
				float releaseTime = this._curves.nozzleReactToFullShapeReleaseTimeCurve.Evaluate(this._reactionToFullShapeReleaseAnimationTime);
				scale += Vector3.Scale(this._reactionToFullShapeLoadScale, this._curves.nozzleReactToFullShapeReleaseScaleCurve.EvaluateXXY(releaseTime, 1f));
				if (this._reactionToFullShapeReleaseAnimationTime > this._reactionToFullShapeReleaseAnimationDuration)
				{
					this._reactionToFullShapeReleaseAnimationTime = -1f;
				}
			}
			// Width and height are floored at 0.75 after all pulses are added; depth is not
			// floored.
			float minScale = 0.75f;
			scale.x = ((scale.x < minScale) ? minScale : scale.x);
			scale.y = ((scale.y < minScale) ? minScale : scale.y);
			this.scaleGroup.localScale = scale;
			// Only the screw's x and y follow girth; its z keeps the rest value.
			float screwScale = this._screwStartScale.x * screwScaleFactor;
			this.screwTransform.localScale = new Vector3(screwScale, screwScale, this._screwStartScale.z);
			// The body's scale reaction uses the shrink in this update (previous minus new x
			// scale), divided by 0.1 and clamped to [-1, 1]. It is sent only when the previous x
			// scale differs at all from rest times the eased target; for example, 1.0 against
			// 1.025 sends it.
			float scaleChange = localScale.x - scale.x;
			float scaleError = Mathf.Abs(localScale.x - this._startScale.x * targetScale);
			if (scaleError > 0f)
			{
				scaleChange = Mathf.Clamp(scaleChange / 0.1f, -1f, 1f);
				this._extruder.body.ReactToScale(scaleChange);
			}
			Vector3 nozzlePosition = this._nozzleStartPosition;
			nozzlePosition.z += girthOffset;
			// The nozzle eases toward its girth-shifted rest position at a rate of 10 per second,
			// without a spring.
			this.nozzleTransform.localPosition = Vector3.Lerp(this.nozzleTransform.localPosition, nozzlePosition, Game.deltaTime * 10f);
			float twist = this._twistInfo.value;
			// The push target is -0.14 at twist 0 and 0 at twist 1, plus the girth offset, floored
			// at -0.14. For example, twist 0.5 with girth 1 gives -0.07 - 0.01 = -0.08.
			float targetOffset = Mathf.Lerp(-0.14f, 0f, twist);
			targetOffset += girthOffset;
			targetOffset = Mathf.Max(targetOffset, -0.14f);
			delta = targetOffset - this._nozzleOffsetAnimationValue;
			this._nozzleOffsetAnimationSpeed -= this._nozzleOffsetAnimationSpeed * Mathf.Min(1f, Game.clampedSmoothDeltaTime * this.nozzleOffsetAnimationSpringDamp);
			this._nozzleOffsetAnimationSpeed += delta * Game.clampedSmoothDeltaTime * this.nozzleOffsetAnimationSpringFactor;
			this._nozzleOffsetAnimationSpeed = Mathf.Clamp(this._nozzleOffsetAnimationSpeed, -1f, 1f);
			this._nozzleOffsetAnimationValue += this._nozzleOffsetAnimationSpeed * Game.clampedSmoothDeltaTime;
			// Hard limit: the sprung offset stays within 0.16 of the rest z, and speed is zeroed
			// at the limit. With rest 0 and a value of 0.2, the excess is 0.04, so the value is
			// pulled back to 0.16. Unlike the scale spring, this limit stops the spring rather
			// than bouncing it.
			float offsetFromStart = this._nozzleOffsetAnimationValue - this._startPosition.z;
			float direction = Mathf.Sign(offsetFromStart);
			float excess = direction * offsetFromStart - 0.16f;
			if (excess > 0f)
			{
				this._nozzleOffsetAnimationValue -= direction * excess;
				this._nozzleOffsetAnimationSpeed *= 0f;
			}
			Vector3 startPosition = this._startPosition;
			startPosition.z += this._nozzleOffsetAnimationValue;
			this.translationGroup.localPosition = startPosition;
		}

		public override void OnShapeChanged(FoodExtrusionShapeInfo prevShape, FoodExtrusionShapeInfo shape)
		{
			// Cancels any appear phase and starts a retract only if none is running, so repeated
			// changes during a retract neither restart nor extend it.
			this._reactionToShapeChangeAppearAnimationTime = -1f;
			if (this._reactionToShapeChangeRetractAnimationTime < 0f)
			{
				this._reactionToShapeChangeRetractAnimationTime = 0f;
			}
		}

		[Header("References")]
		public Transform shapeNozzleTransform;

		public Transform nozzleTransform;

		public Transform screwTransform;

		public Transform extrusionPivot;

		public Transform rotationGroup;

		public Transform translationGroup;

		public Transform scaleGroup;

		public Transform shapeGroup;

		private MeshFilter _meshFilter;

		private Quaternion _startRotation;

		private Vector3 _startPosition;

		private Vector3 _startScale;

		private Vector3 _nozzleStartPosition;

		private Vector3 _screwStartScale;

		private Vector3 _shapeNozzleStartScale;

		/// <summary>
		/// Spring tuning. Factor is acceleration per unit of gap. Damp is the share of speed
		/// removed per second, applied each update as Mathf.Min(1, Damp * step).
		/// </summary>
		[Header("Configuration")]
		[Header("Nozzle scale reaction")]
		public float nozzleMinScale = 0.75f;

		public float nozzleMaxScale = 1.3f;

		public float nozzleScaleAnimationSpringMaxSpeed = 20f;

		public float nozzleScaleAnimationSpringFactor = 1000f;

		public float nozzleScaleAnimationSpringDamp = 300f;

		public float nozzleScaleYAnimationSpringFactor = 1000f;

		public float nozzleScaleYAnimationSpringDamp = 300f;

		public float nozzleOffsetAnimationSpringFactor = 500f;

		public float nozzleOffsetAnimationSpringDamp = 30f;

		public float nozzleTwistAnimationSpringFactor = 1000f;

		public float nozzleTwistAnimationSpringDamp = 30f;

		private float _scaleLerpedTarget;

		private float _scaleAnimationValue;

		private float _scaleAnimationSpeed;

		private float _scaleYAnimationValue;

		private float _scaleYAnimationSpeed;

		private float _nozzleOffsetAnimationValue;

		private float _nozzleOffsetAnimationSpeed;

		private ShapePropertyInfo _girthInfo;

		private ShapePropertyInfo _twistInfo;

		private float _springTwistValue;

		private float _springTwistSpeed;

		private FoodExtrusionShapeInfo _selectedShape;

		private float _reactionToShapeChangeRetractAnimationDuration;

		private float _reactionToShapeChangeAppearAnimationDuration;

		private Vector3 _reactionToShapeChangeScale;

		private float _reactionToShapeChangeNozzleShapeScale;

		private Vector3 _reactionToShapeAppearScale = Vector3.zero;

		private float _reactionToShapeChangeNozzleShapeAppearScale;

		/// <summary>
		/// Animation times use -1 for not running, and count up from 0 while active.
		/// </summary>
		private float _reactionToShapeChangeRetractAnimationTime = -1f;

		private float _reactionToShapeChangeAppearAnimationTime = -1f;

		private Vector3 _reactionToFullShapeLoadScale = Vector3.zero;

		private float _reactionToFullShapeLoadAnimationTime = -1f;

		private float _reactionToFullShapeReleaseAnimationDuration;

		private float _reactionToFullShapeReleaseAnimationTime = -1f;

		private AnimationCurveHub.ShapeMachine _curves;
	}

	/// <summary>
	/// Colours the light materials through a MaterialCache. A base colour comes from the sleep and
	/// wake-up phases, food-added and no-food gradients are blended over it, and the result is
	/// written to every cached material on each update.
	/// </summary>
	[Serializable]
	public class Lights : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public override void Setup()
		{
			base.Setup();
			// Renderers under lightsGroup and the shader property IDs are cached once, so each
			// update only sets values by ID.
			this._materialCache = new MaterialCache();
			this._materialCache.CacheRenderers(this.lightsGroup);
			this._colorID = Shader.PropertyToID("_Color");
			this._secondColorID = Shader.PropertyToID("_SecondColor");
			this._uvTimeID = Shader.PropertyToID("_UVTime");
			this._UVTimeAsScrollFactorID = Shader.PropertyToID("_UVTimeAsScrollFactor");
			this._mainTexID = Shader.PropertyToID("_MainTex");
			this._HackSplitUV = Shader.PropertyToID("_HackSplitUV");
			this._wakeUpAnimationDuration = this.wakeUpTimeCurve.Duration();
			this._foodAddedAnimationDuration = this.foodAddedTimeCurve.Duration();
			this._noFoodAnimationDuration = this.noFoodTimeCurve.Duration();
		}

		public override void OnStationUpdate()
		{
			Color color = this._currentColor;
			// Food-added flash. The gradient's alpha is the blend weight, so transparent keys
			// leave the base colour showing. The time is not passed through foodAddedTimeCurve;
			// that curve's duration only decides when the flash ends.
			if (this._foodAddedAnimationTime >= 0f)
			{
				this._foodAddedAnimationTime += Time.deltaTime;
				Color foodAddedColor = this.foodAddedGradient.Evaluate(this._foodAddedAnimationTime);
				color = Color.Lerp(color, foodAddedColor, foodAddedColor.a);
				if (this._foodAddedAnimationTime > this._foodAddedAnimationDuration)
				{
					this._foodAddedAnimationTime = -1f;
				}
			}
			if (this._noFoodAnimationTime >= 0f)
			{
				this._noFoodAnimationTime += Game.deltaTime;
				Color noFoodColor = this.noFoodIndicationGradient.Evaluate(this.noFoodTimeCurve.Evaluate(this._noFoodAnimationTime));
				// While no-food is active, the weight ramps in over 0.15 s (0.075 s gives 0.5,
				// then it is clamped to 1). After NoFoodEnd it fades from 1 to 0 across the curve
				// duration, and only then does the animation stop. UV time advances by the
				// weighted step, so the scroll slows as the colour fades.
				float noFoodWeight = this._isDoingNoFood ? (this._noFoodAnimationTime / 0.15f) : (1f - this._noFoodAnimationTime / this._noFoodAnimationDuration);
				noFoodWeight = Mathf.Clamp01(noFoodWeight);
				color = Color.Lerp(color, noFoodColor, noFoodWeight);
				this._uvTime += Game.deltaTime * noFoodWeight;
				if (!this._isDoingNoFood && this._noFoodAnimationTime > this._noFoodAnimationDuration)
				{
					this._noFoodAnimationTime = -1f;
				}
			}
			// The captured color is the blended local value; _currentColor stays the unblended
			// base for the next update.
			this._materialCache.ForEachMaterial(delegate(Material material)
			{
				material.SetColor(this._colorID, color);
				material.SetColor(this._secondColorID, this._secondColor);
				material.SetFloat(this._uvTimeID, this._uvTime);
			});
			// Wake-up and sleep change _currentColor, _secondColor and _uvTime after the materials
			// were written, so their output reaches the materials on the next update.
			if (this._wakeUpAnimationTime >= 0f)
			{
				this.WakeUpUpdate();
			}
			else if (this._extruder._state == ShapeMachineExtruder.ShapeMachineState.Sleeping)
			{
				this.SleepUpdate();
			}
		}

		public override void OnFoodCountChanged(int prev, int count)
		{
			// A food change flashes only once idle has begun and no flash is already running;
			// changes made during a flash are ignored.
			if (this._idleAnimationTime >= 0f && this._foodAddedAnimationTime < 0f)
			{
				this._foodAddedAnimationTime = 0f;
			}
		}

		public override void SetState(ShapeMachineExtruder.ShapeMachineState prevState, ShapeMachineExtruder.ShapeMachineState state)
		{
			// Entering Sleeping starts the sleep look. Leaving Sleeping wakes up, except when
			// going straight into NoFood, which starts the no-food pulse without a wake-up.
			// Entering NoFood from any other state calls SleepStart first if _idleAnimationTime is
			// positive, then starts the pulse. All other transitions leave the lights unchanged.
			if (state == ShapeMachineExtruder.ShapeMachineState.Sleeping)
			{
				this.SleepStart();
				return;
			}
			if (prevState == ShapeMachineExtruder.ShapeMachineState.Sleeping)
			{
				if (state == ShapeMachineExtruder.ShapeMachineState.NoFood)
				{
					this.NoFoodStart();
					return;
				}
				this.WakeUpStart();
				return;
			}
			else if (state == ShapeMachineExtruder.ShapeMachineState.NoFood)
			{
				if (this._idleAnimationTime > 0f)
				{
					this.SleepStart();
				}
				this.NoFoodStart();
			}
		}

		private void SleepStart()
		{
			// Clears idle and wake-up, sets both shader floats to 1 for the sleeping look, and
			// hands any running no-food pulse over to its fade-out.
			this._idleAnimationTime = -1f;
			this._wakeUpAnimationTime = -1f;
			this._materialCache.SetFloat(this._UVTimeAsScrollFactorID, 1f);
			this._materialCache.SetFloat(this._HackSplitUV, 1f);
			this.NoFoodEnd();
		}

		private void SleepUpdate()
		{
			// Both curves are evaluated at the extruder's time in the current state, which
			// SetState resets to 0.
			float time = this.sleepingTimeCurve.Evaluate(this._extruder._stateTime);
			this._currentColor = this.sleepingGradient.Evaluate(time);
			this._secondColor = this.sleepingBlackGradient.Evaluate(time);
			this._uvTime = this.sleepingUVTimeCurve.Evaluate(this._extruder._stateTime);
		}

		private void NoFoodEnd()
		{
			// Switches no-food from ramp-in to fade-out. The modulo brings a long-running time
			// back into one curve cycle: 2.3 s with a 1 s duration becomes 0.3, so the next fade
			// weight is about 0.7.
			if (this._isDoingNoFood)
			{
				this._isDoingNoFood = false;
				this._noFoodAnimationTime %= this._noFoodAnimationDuration;
			}
		}

		private void NoFoodStart()
		{
			// Restarts the ramp-in from 0 on every call, even if a pulse is already showing.
			this._noFoodAnimationTime = 0f;
			this._isDoingNoFood = true;
		}

		private void WakeUpStart()
		{
			this._wakeUpAnimationTime = 0f;
			this.NoFoodEnd();
		}

		private void WakeUpUpdate()
		{
			// For the first 0.1 s, the colours are pulled toward the before-wake-up colours by a
			// weight that grows with time; each step lerps from the already-moved colour. On the
			// update that crosses 0.1 s, the shader switches to the wake-up texture with scroll
			// and split turned off. After that, the wake-up curves play with time measured from
			// 0.1 s.
			float prevWakeUpTime = this._wakeUpAnimationTime;
			this._wakeUpAnimationTime += Game.deltaTime;
			float timeMark = 0.1f;
			if (this._wakeUpAnimationTime <= timeMark)
			{
				float fadeProgress = this._wakeUpAnimationTime / timeMark;
				this._currentColor = Color.Lerp(this._currentColor, this.beforeWakeUpColor, fadeProgress);
				this._secondColor = Color.Lerp(this._secondColor, this.beforeWakeUpBlackColor, fadeProgress);
				return;
			}
			if (prevWakeUpTime <= timeMark)
			{
				this._materialCache.SetFloat(this._UVTimeAsScrollFactorID, 0f);
				this._materialCache.SetTexture(this._mainTexID, this.wakeUpTexture);
				this._materialCache.SetFloat(this._HackSplitUV, 0f);
			}
			prevWakeUpTime -= timeMark;
			float wakeUpTime = this._wakeUpAnimationTime - timeMark;
			float time = this.wakeUpTimeCurve.Evaluate(wakeUpTime);
			this._currentColor = this.wakeUpGradient.Evaluate(time);
			this._secondColor = this.wakeUpBlackGradient.Evaluate(time);
			this._uvTime = this.wakeUpUVTimeCurve.Evaluate(time);
			// These events fire once, on the update whose time crosses a mark. At 85% of the curve
			// duration the eyes open and button 1 lights; at 98% button 0 lights and
			// Buttons.TurnOn enables alternation. With a 2 s curve the marks fall 1.7 s and 1.96 s
			// after the fade.
			timeMark = this._wakeUpAnimationDuration * 0.85f;
			if (prevWakeUpTime < timeMark && wakeUpTime >= timeMark)
			{
				this._extruder.eyes.OpenEyes();
				this._extruder.buttons.buttons[1].TurnOn();
			}
			timeMark = this._wakeUpAnimationDuration * 0.98f;
			if (prevWakeUpTime < timeMark && wakeUpTime >= timeMark)
			{
				this._extruder.buttons.buttons[0].TurnOn();
				this._extruder.buttons.TurnOn();
			}
			// Past the full duration the lights enter idle, which ends the wake-up branch and
			// allows food-added flashes.
			if (wakeUpTime > this._wakeUpAnimationDuration)
			{
				this.IdleStart();
			}
		}

		private void IdleStart()
		{
			this._wakeUpAnimationTime = -1f;
			this._idleAnimationTime = 0f;
		}

		[Header("References")]
		public Transform lightsGroup;

		[Header("Sleeping")]
		public Gradient sleepingGradient;

		public Gradient sleepingBlackGradient;

		public AnimationCurve sleepingTimeCurve;

		public AnimationCurve sleepingUVTimeCurve;

		public Texture2D sleepingTexture;

		public Texture2D sleepingUVRemapTexture;

		[Header("Wake up transition")]
		public Color beforeWakeUpColor;

		public Color beforeWakeUpBlackColor;

		public Texture2D wakeUpTexture;

		public Texture2D wakeUpUVRemapTexture;

		public AnimationCurve wakeUpTimeCurve;

		public AnimationCurve wakeUpUVTimeCurve;

		public Gradient wakeUpGradient;

		public Gradient wakeUpBlackGradient;

		[Header("Food added")]
		public Gradient foodAddedGradient;

		public AnimationCurve foodAddedTimeCurve;

		[Header("No food")]
		public Gradient noFoodIndicationGradient;

		public AnimationCurve noFoodTimeCurve;

		private float _wakeUpAnimationTime = -1f;

		private float _idleAnimationTime = -1f;

		private float _wakeUpAnimationDuration;

		private float _foodAddedAnimationTime = -1f;

		private float _foodAddedAnimationDuration;

		private float _noFoodAnimationTime = -1f;

		private float _noFoodAnimationDuration;

		private bool _isDoingNoFood;

		private int _colorID;

		private int _secondColorID;

		private int _mainTexID;

		private int _uvTimeID;

		private int _UVTimeAsScrollFactorID;

		private int _HackSplitUV;

		private Color _currentColor;

		private Color _secondColor;

		private float _uvTime;

		private MaterialCache _materialCache;
	}

	/// <summary>
	/// Owns the eye pair and the idle prompt. When nobody has interacted for the current interval,
	/// the eyes blink and look at the buttons for the prompt's duration, and each prompt steps the
	/// schedule forward.
	/// </summary>
	[Serializable]
	public class Eyes : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		/// <summary>
		/// Returns the first entry of the requested type, or entry 0 when none matches, so the
		/// array must not be empty.
		/// </summary>
		public ShapeMachineExtruder.PointOfInterest GetPointOfInterest(ShapeMachineExtruder.PointOfInterestType pointOfInterestType)
		{
			for (int i = 0; i < this.pointsOfInterest.Length; i++)
			{
				ShapeMachineExtruder.PointOfInterest pointOfInterest = this.pointsOfInterest[i];
				if (pointOfInterest.pointOfInterestType == pointOfInterestType)
				{
					return pointOfInterest;
				}
			}
			return this.pointsOfInterest[0];
		}

		public override void Setup()
		{
			base.Setup();
			for (int i = 0; i < this.eyes.Length; i++)
			{
				this.master.InitPublicSubComponent<ShapeMachineExtruder.Eyes.Eye>(ref this.eyes[i]);
			}
			// Cached once; the prompt logic and Eye.Tick use only this PressButton point.
			this.buttonsPointOfInterest = this.GetPointOfInterest(ShapeMachineExtruder.PointOfInterestType.PressButton);
		}

		public override void OnStationUpdate()
		{
			if (this._extruder._state != ShapeMachineExtruder.ShapeMachineState.Sleeping)
			{
				float lastActivityTime = this._extruder.shaperTool.shapeMachine.GetLastInteractionTime();
				// An interaction stamped with exactly this Game.time counts as happening in this
				// update, so it cancels any prompt and restarts the prompt schedule.
				if (lastActivityTime == Game.time)
				{
					this.buttonsPointOfInterest.promptCount = 0;
					this._promptTimer = -1f;
				}
				if (this._promptTimer < 0f)
				{
					// Idle time is measured from the later of the last interaction and the end of
					// the last prompt. With interval 5 s and duration 1 s, a prompt at 5 s ends at
					// 6 s, and the next one falls due after 11 s using the next interval.
					if (this._lastPrompTime > lastActivityTime)
					{
						lastActivityTime = this._lastPrompTime;
					}
					if (Game.time - lastActivityTime > this.buttonsPointOfInterest.GetInterval())
					{
						this.Blink();
						this._promptTimer = this.buttonsPointOfInterest.GetPromptDuration();
						// Stored as the time at which this prompt will end.
						this._lastPrompTime = Game.time + this._promptTimer;
						this.buttonsPointOfInterest.IncreasePrompt();
						return;
					}
				}
				else
				{
					// Blinks again when the prompt ends, taking the eyes off the buttons; the
					// timer then stays negative until the next prompt.
					this._promptTimer -= Time.deltaTime;
					if (this._promptTimer < 0f)
					{
						this.Blink();
						return;
					}
				}
			}
			else
			{
				// While asleep the reference is kept 3 s ahead, so after waking the first prompt
				// waits the interval plus 3 s unless an interaction comes later.
				this._lastPrompTime = Game.time + 3f;
			}
		}

		public override void OnStationStart()
		{
			// Each station visit restarts every point's schedule at its first interval.
			for (int i = 0; i < this.pointsOfInterest.Length; i++)
			{
				this.pointsOfInterest[i].promptCount = 0;
			}
		}

		public void OpenEyes()
		{
			for (int i = 0; i < this.eyes.Length; i++)
			{
				this.eyes[i].OpenEyes();
			}
		}

		public void Blink()
		{
			for (int i = 0; i < this.eyes.Length; i++)
			{
				this.eyes[i].Blink();
			}
		}

		public bool IsDoingPrompt()
		{
			// True only while a prompt counts down; Eye.Tick uses it to aim the pupils at the
			// buttons.
			return this._promptTimer > 0f;
		}

		public ShapeMachineExtruder.Eyes.Eye[] eyes;

		[Header("Points of interest")]
		public ShapeMachineExtruder.PointOfInterest[] pointsOfInterest;

		[NonSerialized]
		public ShapeMachineExtruder.PointOfInterest buttonsPointOfInterest;

		private float _lastPrompTime;

		private float _promptTimer = -1f;

		/// <summary>
		/// One eye. It swaps the pupil's child sprites per state with a short blink in between, and
		/// in Idle it resizes the pupil on girth changes and circles it on twist changes.
		/// </summary>
		[Serializable]
		public class Eye : ShapeMachineExtruder.ShapeMachineSubComponent
		{
			public override void Setup()
			{
				base.Setup();
				this._startRotation = this.eyePupil.localRotation;
				this._startScale = this.eyePupil.localScale;
				this._startPosition = this.eyePupil.localPosition;
				this._girthInfo = this._extruder.shaperTool.GetShapePropertyInfo(ShapeProperty.Girth);
				this._twistInfo = this._extruder.shaperTool.GetShapePropertyInfo(ShapeProperty.Twist);
			}

			public override void Tick()
			{
				base.Tick();
				// The open timer only advances while the eye shows Blink, which Lights sets
				// through OpenEyes near the end of the wake-up. 0.1 s later the no-food flag is
				// shown, and the state queued during the wake is applied without another blink.
				if (this._openEyesTimer >= 0f && this._state == ShapeMachineExtruder.ShapeMachineState.Blink)
				{
					this._openEyesTimer += Time.deltaTime;
					if (this._openEyesTimer > 0.1f)
					{
						this._extruder.noFoodIndication.Show();
						this.SetEyeState(this._pendingState, false);
						this._openEyesTimer = -1f;
					}
				}
				// Ends a blink after 0.1 s and shows the state queued by SetEyeState.
				if (this._blinkTimer >= 0f)
				{
					this._blinkTimer -= Time.deltaTime;
					if (this._blinkTimer < 0f)
					{
						this.SetEyeState(this._pendingStateAfterBlink, false);
					}
				}
				float pupilScale = 1f;
				if (this._state == ShapeMachineExtruder.ShapeMachineState.Idle)
				{
					// Debounced girth reaction. The first change starts a 0.2 s delay, and further
					// changes during that delay only update the target. When the delay runs out, a
					// 1 s reaction starts and the delay is parked at 0, so a change during the
					// reaction restarts the 1 s. When the reaction ends, the delay returns to -1.
					if (this._girthInfo.value != this._prevGirth)
					{
						this._prevGirth = this._girthInfo.value;
						if (this._girthStartReactionDelay < 0f)
						{
							this._girthStartReactionDelay = 0.2f;
						}
						else if (this._girthStartReactionDelay == 0f)
						{
							this._girthReactionTimer = 1f;
						}
					}
					if (this._girthStartReactionDelay > 0f)
					{
						this._girthStartReactionDelay -= Game.deltaTime;
						if (this._girthStartReactionDelay < 0f)
						{
							this._girthReactionTimer = 1f;
							this._girthStartReactionDelay = 0f;
						}
					}
					if (this._girthReactionTimer > 0f)
					{
						this._girthReactionTimer -= Time.deltaTime;
						this._lerpedGirth = Mathf.Lerp(this._lerpedGirth, this._prevGirth, Game.deltaTime * 20f);
						// Girth 0 gives 0.5 and girth 1 gives 1.2 of the rest scale. After a
						// reaction ends, _lerpedGirth is reset to 0.8, so the next reaction eases
						// from there.
						pupilScale = Mathf.Lerp(0.5f, 1.2f, this._lerpedGirth);
						if (this._girthReactionTimer < 0f)
						{
							this._girthStartReactionDelay = -1f;
							this._lerpedGirth = 0.8f;
						}
					}
				}
				Vector3 targetScale = Vector3.Scale(this._startScale, new Vector3(pupilScale, pupilScale, 1f));
				// The scale eases at a rate of 20 per second during a girth reaction and 10
				// otherwise, which returns the pupil to rest size.
				Vector3 localScale = Vector3.Lerp(this.eyePupil.localScale, targetScale, Game.deltaTime * ((this._girthReactionTimer <= 0f) ? 10f : 20f));
				this.eyePupil.localScale = localScale;
				Vector3 targetPosition = this._startPosition;
				if (this._state == ShapeMachineExtruder.ShapeMachineState.Idle)
				{
					// The look radius shrinks with girth: 0.03 at girth 0 and 0.006 at girth 1.
					float lookRadius = 0.03f * Mathf.Lerp(1f, 0.2f, this._girthInfo.value);
					if (this._twistInfo.value != this._prevTwist)
					{
						this._prevTwist = this._twistInfo.value;
						if (this._twistStartReactionDelay < 0f)
						{
							this._twistStartReactionDelay = 0.2f;
						}
						else if (this._twistStartReactionDelay == 0f)
						{
							this._twistReactionTimer = 1f;
						}
					}
					if (this._twistStartReactionDelay > 0f)
					{
						this._twistStartReactionDelay -= Game.deltaTime;
						if (this._twistStartReactionDelay < 0f)
						{
							this._twistReactionTimer = 1f;
							this._twistStartReactionDelay = 0f;
						}
					}
					if (this._twistReactionTimer > 0f)
					{
						this._twistReactionTimer -= Game.deltaTime;
						this._lerpedTwist = Mathf.Lerp(this._lerpedTwist, this._prevTwist, Game.deltaTime * 5f);
						// Twist 0 to 1 sweeps the look angle from 90 to -90 degrees, converted to
						// radians. The pupil is offset by (sin, cos) times the radius, so twist 0
						// moves it toward +x, 0.5 toward +y and 1 toward -x.
						float lookAngle = Mathf.LerpAngle(90f, -90f, this._lerpedTwist) * 0.017453292f;
						targetPosition.x += Mathf.Sin(lookAngle) * lookRadius;
						targetPosition.y += Mathf.Cos(lookAngle) * lookRadius;
						if (this._twistReactionTimer < 0f)
						{
							this._twistStartReactionDelay = -1f;
						}
					}
					else if (this._extruder.eyes.IsDoingPrompt())
					{
						// Without a twist reaction, an active prompt aims the pupil at the
						// PressButton point's offset.
						targetPosition.x += this._extruder.eyes.buttonsPointOfInterest.lookAtOffset.x;
						targetPosition.y += this._extruder.eyes.buttonsPointOfInterest.lookAtOffset.y;
					}
				}
				// Position slerps at a rate of 20 per second during a twist reaction and 10
				// otherwise.
				this.eyePupil.localPosition = Vector3.Slerp(this.eyePupil.localPosition, targetPosition, Game.deltaTime * ((this._twistReactionTimer > 0f) ? 20f : 10f));
			}

			public void OpenEyes()
			{
				// Shows Blink directly. Because the target state is already Blink, no blink is
				// queued, and this lets the open timer in Tick begin advancing.
				this.SetEyeState(ShapeMachineExtruder.ShapeMachineState.Blink, true);
			}

			public void Blink()
			{
				// Re-enters the current state through a blink. If a blink is already running, only
				// the queued state changes and the timer is not restarted.
				this.SetEyeState(this._state, true);
			}

			public override void SetState(ShapeMachineExtruder.ShapeMachineState prevState, ShapeMachineExtruder.ShapeMachineState state)
			{
				// Blinks on most transitions, but not from Sleeping into NoFood or out of NoFood.
				// Waking into any other state arms the open timer. While it is armed, incoming
				// states are only queued, so the eyes keep their current sprite until OpenEyes is
				// called.
				bool blink = true;
				if (prevState == ShapeMachineExtruder.ShapeMachineState.Sleeping)
				{
					if (state == ShapeMachineExtruder.ShapeMachineState.NoFood)
					{
						blink = false;
					}
					else
					{
						this._openEyesTimer = 0f;
					}
				}
				else if (prevState == ShapeMachineExtruder.ShapeMachineState.NoFood)
				{
					blink = false;
				}
				if (this._openEyesTimer >= 0f)
				{
					this._pendingState = state;
					return;
				}
				this.SetEyeState(state, blink);
			}

			private void SetEyeState(ShapeMachineExtruder.ShapeMachineState state, bool blink = true)
			{
				// A blinking request shows Blink and queues the real state. A second request
				// during a blink just replaces the queued state.
				if (blink && state != ShapeMachineExtruder.ShapeMachineState.Blink)
				{
					this._pendingStateAfterBlink = state;
					state = ShapeMachineExtruder.ShapeMachineState.Blink;
					if (this._blinkTimer < 0f)
					{
						this._blinkTimer = 0.1f;
					}
					else
					{
						return;
					}
				}
				this._state = state;
				if (null != this._prevState)
				{
					this._prevState.SetActive(false);
				}
				// Uses the child at (state - Idle); Happy (3) is child 2 and Blink (7) is child 6.
				this._prevState = this.eyePupil.transform.GetChild((int)(state - ShapeMachineExtruder.ShapeMachineState.Idle)).gameObject;
				this._prevState.SetActive(true);
			}

			public float sign = 1f;

			/// <summary>
			/// Timers use -1 for parked, and the girth and twist delays use 0 for reaction running.
			/// </summary>
			private float _openEyesTimer = -1f;

			private float _blinkTimer = -1f;

			private float _girthReactionTimer = -1f;

			private float _girthStartReactionDelay = -1f;

			private float _twistReactionTimer = -1f;

			private float _twistStartReactionDelay = -1f;

			public Transform eyePupil;

			private Quaternion _startRotation;

			private Vector3 _startScale;

			private Vector3 _startPosition;

			private ShapePropertyInfo _girthInfo;

			private ShapePropertyInfo _twistInfo;

			private GameObject _prevState;

			private ShapeMachineExtruder.ShapeMachineState _state;

			private bool _isDoingEyeOpening;

			private ShapeMachineExtruder.ShapeMachineState _pendingState;

			private ShapeMachineExtruder.ShapeMachineState _pendingStateAfterBlink;

			private float _prevGirth;

			private float _lerpedGirth;

			private float _prevTwist;

			private float _lerpedTwist;
		}
	}

	/// <summary>
	/// Sums additive wobbles (scale, twist, shape change, food impact, extrusion load and release)
	/// into one offset and rotation for bodyGroup on each update.
	/// </summary>
	[Serializable]
	public class Body : ShapeMachineExtruder.ShapeMachineSubComponent
	{
		public override void Setup()
		{
			base.Setup();
			// The rest pose and vibration curves are captured here. The shape-change, impact and
			// full-shape animations read the shared curve hub through _curves.
			this._originalPosition = this.vibrationPivot.position;
			this._originalRotation = this.vibrationPivot.rotation;
			AnimationCurveHub.ShapeMachine shapeMachine = RootBehaviour<Game>.Instance.animationCurveHub.shapeMachine;
			this._curves = shapeMachine;
			this._vibrationExtrudingOffsetCurve = shapeMachine.extruderVibrationOffsetCurve;
			this._vibrationExtrudingRotationCurve = shapeMachine.extruderVibrationRotationCurve;
			this._vibrationNoFoodOffsetCurve = shapeMachine.extruderVibrationNoFoodOffsetCurve;
			this._vibrationNoFoodRotationCurve = shapeMachine.extruderVibrationNoFoodRotationCurve;
			this._reactionToScaleAnimationCurve = shapeMachine.bodyDueToScaleChangeTimeCurve;
			this._reactionToScaleOffsetCurve = shapeMachine.bodyOffsetDueToScaleChangeCurve;
			this._reactionToScaleRotationCurve = shapeMachine.bodyRotationDueToScaleChangeCurve;
			this._reactionToScaleAnimationDuration = this._reactionToScaleAnimationCurve.Duration();
			this._reactionToTwistAnimationCurve = shapeMachine.bodyDueToTwistChangeTimeCurve;
			this._reactionToTwistOffsetCurve = shapeMachine.bodyOffsetDueToTwistChangeCurve;
			this._reactionToTwistRotationCurve = shapeMachine.bodyRotationDueToTwistChangeCurve;
			this._reactionToTwistAnimationDuration = this._reactionToTwistAnimationCurve.Duration();
			this._reactionToShapeChangeRetractAnimationDuration = this._curves.nozzleReactToShapeChangeRetractTimeCurve.Duration();
			this._reactionToShapeChangeAppearAnimationDuration = this._curves.nozzleReactToShapeChangeAppearTimeCurve.Duration();
			this._reactToFoodImpactAnimationDuration = this._curves.bodyDueToFoodImpactTimeCurve.Duration();
			this._reactionToFullShapeReleaseAnimationDuration = this._curves.nozzleReactToFullShapeReleaseTimeCurve.Duration();
			this._girthInfo = this._extruder.shaperTool.GetShapePropertyInfo(ShapeProperty.Girth);
		}

		public override void OnStationUpdate()
		{
			bool isReacting = false;
			Vector3 bodyOffset = Vector3.zero;
			Quaternion bodyRotation = Quaternion.identity;
			// Edge detection for a per-update signal. ReactToScale sets the detector, which is
			// cleared after each update, so the caller must call it on every update to keep
			// reacting. A rising edge starts a stopped animation at 0. A falling edge wraps the
			// time into one cycle so the current cycle finishes, for example 3.4 s with a 1 s
			// curve continues from 0.4.
			if (this._isReactingToScaleDetector != this._isReactingToScale)
			{
				if (!this._isReactingToScaleDetector)
				{
					this._reactionToScaleAnimationTime %= this._reactionToScaleAnimationDuration;
				}
				else if (this._reactionToScaleAnimationTime < 0f)
				{
					this._reactionToScaleAnimationTime = 0f;
				}
				this._isReactingToScale = this._isReactingToScaleDetector;
			}
			if (this._reactionToScaleAnimationTime >= 0f)
			{
				isReacting = true;
				this._reactionToScaleAnimationTime += Game.deltaTime;
				if (!this._isReactingToScale && this._reactionToScaleAnimationTime > this._reactionToScaleAnimationDuration)
				{
					this._reactionToScaleAnimationTime = -1f;
				}
				// Strength eases toward the last velocity at a rate of 10 per second and is passed
				// as the curve's second argument.
				this._reactionToScaleSpeed = Mathf.Lerp(this._reactionToScaleSpeed, this._reactionToScaleSpeedTarget, Time.deltaTime * 10f);
				float scaleTime = this._reactionToScaleAnimationCurve.Evaluate(this._reactionToScaleAnimationTime);
				bodyOffset += this._reactionToScaleOffsetCurve.Evaluate(scaleTime, this._reactionToScaleSpeed);
				bodyRotation *= Quaternion.Euler(this._reactionToScaleRotationCurve.Evaluate(scaleTime, this._reactionToScaleSpeed));
			}
			this._isReactingToScaleDetector = false;
			// Same edge handling for twist. Mouth calls ReactToTwist on each of its updates, so
			// the detector is set on any update where Mouth ran before Body.
			if (this._isReactingToTwistDetector != this._isReactingToTwist)
			{
				if (!this._isReactingToTwistDetector)
				{
					this._reactionToTwistAnimationTime %= this._reactionToTwistAnimationDuration;
				}
				else if (this._reactionToTwistAnimationTime < 0f)
				{
					this._reactionToTwistAnimationTime = 0f;
				}
				this._isReactingToTwist = this._isReactingToTwistDetector;
			}
			if (this._reactionToTwistAnimationTime >= 0f)
			{
				isReacting = true;
				this._reactionToTwistAnimationTime += Game.deltaTime;
				if (!this._isReactingToTwist && this._reactionToTwistAnimationTime > this._reactionToTwistAnimationDuration)
				{
					this._reactionToTwistAnimationTime = -1f;
				}
				this._reactionToTwistSpeed = Mathf.Lerp(this._reactionToTwistSpeed, this._reactionToTwistSpeedTarget, Time.deltaTime * 10f);
				float twistTime = this._reactionToTwistAnimationCurve.Evaluate(this._reactionToTwistAnimationTime);
				bodyOffset += this._reactionToTwistOffsetCurve.Evaluate(twistTime, this._reactionToTwistSpeed);
				bodyRotation *= Quaternion.Euler(this._reactionToTwistRotationCurve.Evaluate(twistTime, this._reactionToTwistSpeed));
			}
			this._isReactingToTwistDetector = false;
			// The shape-change retract and appear phases mirror Mouth's, using body offset and
			// rotation curves, including the fading leftover of an interrupted appear.
			if (this._reactionToShapeChangeRetractAnimationTime >= 0f)
			{
				this._reactionToShapeChangeRetractAnimationTime += Game.deltaTime;
				float retractTime = this._curves.nozzleReactToShapeChangeRetractTimeCurve.Evaluate(this._reactionToShapeChangeRetractAnimationTime);
				this._reactionToShapeChangeOffset = this._curves.bodyOffsetDueToShapeChangeRetractCurve.Evaluate(retractTime, 1f);
				this._reactionToShapeChangeRotation = this._curves.bodyRotationDueToShapeChangeRetractCurve.Evaluate(retractTime, 1f);
				float appearFade = Mathf.Lerp(1f, 0f, this._reactionToShapeChangeRetractAnimationTime / this._reactionToShapeChangeRetractAnimationDuration);
				this._reactionToShapeChangeOffset += this._reactionToShapeAppearOffset * appearFade;
				this._reactionToShapeChangeRotation += this._reactionToShapeAppearRotation * appearFade;
				bodyOffset += this._reactionToShapeChangeOffset;
				bodyRotation *= Quaternion.Euler(this._reactionToShapeChangeRotation);
				if (this._reactionToShapeChangeRetractAnimationTime > this._reactionToShapeChangeRetractAnimationDuration)
				{
					this._reactionToShapeChangeAppearAnimationTime = 0f;
					this._reactionToShapeChangeRetractAnimationTime = -1f;
				}
			}
			else if (this._reactionToShapeChangeAppearAnimationTime >= 0f)
			{
				this._reactionToShapeChangeAppearAnimationTime += Game.deltaTime;
				float appearTime = this._curves.nozzleReactToShapeChangeAppearTimeCurve.Evaluate(this._reactionToShapeChangeAppearAnimationTime);
				this._reactionToShapeAppearOffset = Vector3.Scale(this._reactionToShapeChangeOffset, this._curves.bodyOffsetDueToShapeChangeAppearCurve.Evaluate(appearTime, 1f));
				this._reactionToShapeAppearRotation = Vector3.Scale(this._reactionToShapeChangeRotation, this._curves.bodyRotationDueToShapeChangeAppearCurve.Evaluate(appearTime, 1f));
				bodyOffset += this._reactionToShapeAppearOffset;
				bodyRotation *= Quaternion.Euler(this._reactionToShapeAppearRotation);
				if (this._reactionToShapeChangeAppearAnimationTime > this._reactionToShapeChangeAppearAnimationDuration)
				{
					this._reactionToShapeChangeAppearAnimationTime = -1f;
				}
			}
			// Food-impact wobble started by OnCollision. Only the z rotation is scaled by the
			// impact factor, so the side and strength of the hit set the direction and size of the
			// tilt.
			if (this._reactToFoodImpactAnimationTime >= 0f)
			{
				this._reactToFoodImpactAnimationTime += Game.deltaTime * this._reactToFoodImpactAnimationSpeed;
				float impactTime = this._curves.bodyDueToFoodImpactTimeCurve.Evaluate(this._reactToFoodImpactAnimationTime);
				bodyOffset += this._curves.bodyOffsetDueToFoodImpactCurve.Evaluate(impactTime, 1f);
				Vector3 impactRotation = this._curves.bodyRotationDueToFoodImpactCurve.Evaluate(impactTime, 1f);
				impactRotation.z *= this._reactToFoodImpactFactor.x;
				bodyRotation *= Quaternion.Euler(impactRotation);
				if (this._reactToFoodImpactAnimationTime > this._reactToFoodImpactAnimationDuration)
				{
					this._reactToFoodImpactAnimationTime = -1f;
				}
			}
			// Load and release work as in Mouth, with strength fixed at load start from girth: 0.5
			// at girth 0 and 1.2 at girth 1.
			if (this._reactionToFullShapeReleaseAnimationTime < 0f && this._reactionToFullShapeLoadAnimationTime < 0f && this._extruder.shaperTool.IsShaping())
			{
				this._reactionToFullShapeLoadAnimationTime = 0f;
				this._reactionToFullShapeStrength = Mathf.Lerp(0.5f, 1.2f, this._girthInfo.value);
			}
			if (this._reactionToFullShapeLoadAnimationTime >= 0f)
			{
				this._reactionToFullShapeLoadAnimationTime += Game.deltaTime;
				float loadTime = this._curves.nozzleReactToFullShapeLoadTimeCurve.Evaluate(this._reactionToFullShapeLoadAnimationTime);
				this._reactionToFullShapeLoadOffset = this._curves.bodyOffsetDueToFullShapeLoadCurve.Evaluate(loadTime, this._reactionToFullShapeStrength);
				bodyOffset += this._reactionToFullShapeLoadOffset;
				this._reactionToFullShapeLoadRotation = this._curves.bodyRotationDueToFullShapeLoadCurve.Evaluate(loadTime, this._reactionToFullShapeStrength);
				bodyRotation *= Quaternion.Euler(this._reactionToFullShapeLoadRotation);
				if (!this._extruder.shaperTool.IsShaping())
				{
					this._reactionToFullShapeReleaseAnimationTime = 0f;
					this._reactionToFullShapeLoadAnimationTime = -1f;
				}
			}
			else if (this._reactionToFullShapeReleaseAnimationTime >= 0f)
			{
				this._reactionToFullShapeReleaseAnimationTime += Game.deltaTime;
				float releaseTime = this._curves.nozzleReactToFullShapeReleaseTimeCurve.Evaluate(this._reactionToFullShapeReleaseAnimationTime);
				bodyOffset += Vector3.Scale(this._reactionToFullShapeLoadOffset, this._curves.bodyOffsetDueToFullShapeReleaseCurve.Evaluate(releaseTime, this._reactionToFullShapeStrength));
				bodyRotation *= Quaternion.Euler(Vector3.Scale(this._reactionToFullShapeLoadRotation, this._curves.bodyRotationDueToFullShapeReleaseCurve.Evaluate(releaseTime, this._reactionToFullShapeStrength)));
				if (this._reactionToFullShapeReleaseAnimationTime > this._reactionToFullShapeReleaseAnimationDuration)
				{
					this._reactionToFullShapeReleaseAnimationTime = -1f;
				}
			}
			// Only the scale and twist reactions set isReacting, so the other contributions reach
			// bodyGroup only on updates where one of those two is running; otherwise bodyGroup
			// keeps its last pose.
			if (isReacting)
			{
				this.bodyGroup.localPosition = bodyOffset;
				this.bodyGroup.localRotation = bodyRotation;
			}
		}

		/// <summary>
		/// Must be called on every update for a continuous reaction. The velocity becomes the
		/// strength target; Mouth passes its clamped scale change.
		/// </summary>
		public void ReactToScale(float velocity = 1f)
		{
			this._isReactingToScaleDetector = true;
			this._reactionToScaleSpeedTarget = velocity;
		}

		public void ReactToTwist(float velocity = 1f)
		{
			this._isReactingToTwistDetector = true;
			this._reactionToTwistSpeedTarget = velocity;
		}

		/// <summary>
		/// Marks vibration and picks the extruding curves when there is food, or the no-food curves
		/// otherwise.
		/// </summary>
		public void Vibrate(bool hasFood)
		{
			this._isVibrating = true;
			if (this._hasFood != hasFood)
			{
				this._hasFood = hasFood;
			}
			if (this._hasFood)
			{
				this._vibrationOffsetCurve = this._vibrationExtrudingOffsetCurve;
				this._vibrationRotationCurve = this._vibrationExtrudingRotationCurve;
				return;
			}
			this._vibrationOffsetCurve = this._vibrationNoFoodOffsetCurve;
			this._vibrationRotationCurve = this._vibrationNoFoodRotationCurve;
		}

		public override void OnShapeChanged(FoodExtrusionShapeInfo prevShape, FoodExtrusionShapeInfo shape)
		{
			this._reactionToShapeChangeAppearAnimationTime = -1f;
			if (this._reactionToShapeChangeRetractAnimationTime < 0f)
			{
				this._reactionToShapeChangeRetractAnimationTime = 0f;
			}
		}

		public override void OnCollision(Collision2D collision)
		{
			// Ignored while an impact animation is running. Only the first contact is read.
			// Strength comes from the squared relative speed through a curve, and the side is +1
			// when the contact is at or right of this transform's x and -1 when left. A hit 0.2 to
			// the left evaluates the factor curve at 0.2. With no contacts, the previous factor is
			// reused.
			if (this._reactToFoodImpactAnimationTime < 0f)
			{
				if (collision.GetContacts(this._contact) > 0)
				{
					float impactStrength = this._curves.bodyFeedbackDueToFoodImpactBasedOnSpeedCurve.Evaluate(this._contact[0].relativeVelocity.sqrMagnitude);
					Vector2 point = this._contact[0].point;
					float offsetX = point.x - this.trans.position.x;
					float side = (offsetX >= 0f) ? 1f : -1f;
					this._reactToFoodImpactFactor.x = impactStrength * side * this._curves.bodyRotDueToFoodImpactFactorCurve.Evaluate(side * offsetX);
				}
				this._reactToFoodImpactAnimationTime = 0f;
			}
		}

		[Header("References")]
		public Transform vibrationPivot;

		public Transform bodyGroup;

		private bool _isVibrating;

		private float _vibrationWeight;

		private float _vibrationAnimationTime;

		private bool _hasFood;

		private Vector3 _originalPosition;

		private Quaternion _originalRotation;

		private Vector3AnimationCurve _vibrationOffsetCurve;

		private Vector3AnimationCurve _vibrationRotationCurve;

		private Vector3AnimationCurve _vibrationExtrudingOffsetCurve;

		private Vector3AnimationCurve _vibrationExtrudingRotationCurve;

		private Vector3AnimationCurve _vibrationNoFoodOffsetCurve;

		private Vector3AnimationCurve _vibrationNoFoodRotationCurve;

		private AnimationCurve _reactionToScaleAnimationCurve;

		private Vector3AnimationCurve _reactionToScaleOffsetCurve;

		private Vector3AnimationCurve _reactionToScaleRotationCurve;

		private float _reactionToScaleAnimationDuration;

		private bool _isReactingToScale;

		private bool _isReactingToScaleDetector;

		private float _reactionToScaleAnimationTime = -1f;

		private float _reactionToScaleSpeedTarget;

		private float _reactionToScaleSpeed;

		private AnimationCurve _reactionToTwistAnimationCurve;

		private Vector3AnimationCurve _reactionToTwistOffsetCurve;

		private Vector3AnimationCurve _reactionToTwistRotationCurve;

		private float _reactionToTwistAnimationDuration;

		private float _reactionToTwistAnimationTime = -1f;

		private bool _isReactingToTwistDetector;

		private bool _isReactingToTwist;

		private float _reactionToTwistSpeedTarget;

		private float _reactionToTwistSpeed;

		private float _reactionToShapeChangeRetractAnimationDuration;

		private float _reactionToShapeChangeAppearAnimationDuration;

		private Vector3 _reactionToShapeChangeOffset;

		private Vector3 _reactionToShapeChangeRotation;

		private Vector3 _reactionToShapeAppearOffset;

		private Vector3 _reactionToShapeAppearRotation;

		private float _reactionToShapeChangeRetractAnimationTime = -1f;

		private float _reactionToShapeChangeAppearAnimationTime = -1f;

		private AnimationCurveHub.ShapeMachine _curves;

		private float _reactToFoodImpactAnimationDuration;

		private float _reactToFoodImpactAnimationTime = -1f;

		private float _reactToFoodImpactAnimationSpeed = 1f;

		/// <summary>
		/// A one-slot array reused for each GetContacts call.
		/// </summary>
		private ContactPoint2D[] _contact = new ContactPoint2D[1];

		/// <summary>
		/// Only x is used, as the multiplier for the z rotation.
		/// </summary>
		private Vector3 _reactToFoodImpactFactor;

		private Vector3 _reactionToFullShapeLoadOffset;

		private Vector3 _reactionToFullShapeLoadRotation;

		private float _reactionToFullShapeReleaseAnimationDuration;

		private float _reactionToFullShapeStrength;

		private ShapePropertyInfo _girthInfo;

		private float _reactionToFullShapeLoadAnimationTime = -1f;

		private float _reactionToFullShapeReleaseAnimationTime = -1f;
	}

	public enum PointOfInterestType
	{
		None,
		PressButton,
		InteractSettings
	}

	/// <summary>
	/// Prompt schedule. promptCount indexes both arrays, and IncreasePrompt stops at the last
	/// interval, so the final interval and duration repeat. Neither array may be empty, and
	/// promptDurations needs at least as many entries as promptIntervals.
	/// </summary>
	[Serializable]
	public class PointOfInterest
	{
		public float GetInterval()
		{
			return this.promptIntervals[this.promptCount];
		}

		public float GetPromptDuration()
		{
			return this.promptDurations[this.promptCount];
		}

		public void IncreasePrompt()
		{
			if (this.promptCount < this.promptIntervals.Length - 1)
			{
				this.promptCount++;
			}
		}

		public ShapeMachineExtruder.PointOfInterestType pointOfInterestType;

		public Vector2 lookAtOffset;

		public float[] promptIntervals;

		public float[] promptDurations;

		/// <summary>
		/// Runtime counter that Eyes resets on station start and on each interaction.
		/// </summary>
		[NonSerialized]
		public int promptCount;
	}
}
