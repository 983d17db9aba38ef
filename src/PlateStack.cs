/*
 * Animates presentation plates dropping onto a serving tray stack, then slides the whole stack and
 * the tray away, destroys the plates and their food, and brings the tray back. AddPlateToStack
 * works out where a plate lands on top of the stack and adds it to the list. Tick then runs three
 * timed phases in a fixed order: the slide-out, the accelerating fall and a bounce that also
 * rattles the plates below. A phase runs while its time field is zero or more and is off at -1.
 * ClearStack starts the slide-out, which waits for any falling or bouncing plate to finish, and
 * Setup must run before any of these calls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlateStack : MasterBehaviour
{
	#region --------VARIABLES-------

	//References
	public              Transform           stackEndPos;
	/// <summary>
	/// The tray slides out with the plates; the shadow below follows it in x and z but keeps its
	/// original height and rotation.
	/// </summary>
	public              Transform           stackTrayTransform;
	public              Transform           stackTrayShadowTransform;

	//Links
	[NonSerialized]     FoodManager         _foodManager;
	[NonSerialized]     ServingTool         _servingTool;

	//Scene audio
	AudioHubRestaurant.Serving              _servingAudio;

	//Plate stack
	List<PresentationPlate>                 _plateStack;
	/// <summary>
	/// Holds the food stacks of every plate added since the last clear; AddPlateToStack creates it
	/// on first use and ClearStack_Internal sets it back to null.
	/// </summary>
	List<Meal.FoodStack>                    _foodStacksOnPlate;
	/// <summary>
	/// The plate now falling or bouncing; each AddPlateToStack call replaces it, so only the newest
	/// plate is animated.
	/// </summary>
	PresentationPlate                       _fallingPlate;
	/// <summary>
	/// Fall speed in units per second; FallingPlateTick raises it by PLATE_FALL_ACCELERATION every
	/// second.
	/// </summary>
	float                                   _fallingSpeed           = 0;
	AnimationCurve                          _fallingPlateWobbelingStrenght;
	AnimationCurve                          _fallingPlateWobbelingStart;
	AnimationCurve                          _plateBounceCurve;
	AnimationCurve                          _plateBounceRotationCurve;
	AnimationCurve                          _plateBounceWobbelingStrenght;
	/// <summary>
	/// Set in Setup to the longest of the two bounce curves and the two rattle curves, so no curve
	/// is cut short.
	/// </summary>
	float                                   _plateBounceDuration;
	AnimationCurve                          _stackRattleStrenghtCurve;
	AnimationCurve                          _stackRattleRotationCurve;
	AnimationCurve                          _stackRattleFalloff;

	Vector3                                 _fallingPlateStartPosition;
	Quaternion                              _fallingPlateStartRotation;
	Vector3                                 _fallingPlateTargetPosition;
	Quaternion                              _fallingPlateTargetRotation;
	const float                             RANDOM_ROTATION         = 45.0f;
	const float                             PLATE_FALL_ACCELERATION = 18.0f;
	float                                   _fallingPlateStartDistance;
	/// <summary>
	/// -1 means no fall is running; _bounceTime, _stackClearingMovementTime and
	/// _stackTrayReturnMovementTime use the same convention.
	/// </summary>
	float                                   _fallingPlateTime       = -1.0f;
	float                                   _bounceTime             = -1.0f;
	bool                                    _clearPlates;
	const float                             CLEAR_PLATES_DELAY      = 0.4f;
	float                                   _leaveStationCountDown  = -1.0f;

	//Plate stack animation
	AnimationCurve                          _stackClearingHorizontalMovement;
	AnimationCurve                          _stackClearingVerticalMovement;
	AnimationCurve                          _stackClearingWobelingStrenght;
	AnimationCurve                          _stackClearingStaggering;
	const float                             WOBBLE_ANGLE            = 2.0f;
	const float                             WOBBLE_FREQUENCY        = 20.0f;
	const float                             RATTLE_ANGLE            = 2.5f;
	const float                             RATTLE_ROTATION         = 7.5f;
	const float                             BOUNCE_ROTATION         = 10.0f;
	/// <summary>
	/// Sets the largest per-plate delay, in seconds, during the slide-out; FallingPlateTick also
	/// uses it as the distance at which a plate counts as landed.
	/// </summary>
	const float                             CLEAR_STACK_STAGGER     = 0.01f;
	const float                             CLEAR_STACK_ANGLE       = 2.5f;
	/// <summary>
	/// Lift in world units, multiplied by the vertical clearing curve.
	/// </summary>
	const float                             CLEAR_STACK_HOVER_HEIGHT= 0.1f;
	float                                   _stackClearingMovementTime = -1.0f;
	float                                   _stackClearingMovementDuration;
	float                                   _stackTrayReturnMovementTime = -1.0f;
	/// <summary>
	/// Both are captured once in Setup; plates only use their x and z, because each plate's y comes
	/// from its own height in the stack.
	/// </summary>
	Vector3                                 _stackClaeringPlateStart;
	Vector3                                 _stackClaeringPlateTarget;

	//Save tray position
	Vector3                                 _stackTrayOrigPos;
	Quaternion                              _stackTrayOrigRot;
	Vector3                                 _stackTrayShadowOrigPos;
	Quaternion                              _stackTrayShadowOrigRot;

	//Utils
	System.Random                           myRandomyThingy;

	/// <summary>
	/// Height in mesh units at which GetCurrentNormalizedHeight reaches 1 and IsStackFull returns
	/// true.
	/// </summary>
	public float stackMaxHeight = 1.67f;

	#endregion --------VARIABLES-------

	#region -----------------------------RANDOM
	/// <summary>
	/// Each frame reseeds with the same seed, so plate i draws the same value every frame and keeps
	/// a fixed wobble phase instead of jittering.
	/// </summary>
	void SetRandomy (int seed)
	{
		myRandomyThingy = new System.Random (seed);
	}

	/// <summary>
	/// Returns a value in [0, 1), which is added to a wobble angle in radians.
	/// </summary>
	float GetRandomyValue ()
	{
		return (float) myRandomyThingy.NextDouble ();
	}
	#endregion

	#region ------------------------HELPERS

	/// <summary>
	/// True while a plate is falling or bouncing; LeaveStationTick pauses the slide-out until this
	/// is false.
	/// </summary>
	bool IsAddingPlate ()
	{
		return _fallingPlateTime >= 0.0f || _bounceTime >= 0.0f;
	}
	
	/// <summary>
	/// Gives the world y of the top of the newest plate's renderer bounds, or this object's own y
	/// when the stack is empty.
	/// </summary>
	float GetStackTopHeight ()
	{
		if (_plateStack.Count == 0)
		{
			return this.transform.position.y;
		}
		return _plateStack[_plateStack.Count - 1].instanceRenderer.bounds.max.y;
	}

	/// <summary>
	/// Adds up the height of each plate's mesh bounds in the mesh's own units, ignoring scale and
	/// overlap; three plates 0.1 tall give 0.3, and an empty stack gives 0.
	/// </summary>
	public float GetCurrentHeight()
	{
		float height = 0.0f;
		for (int i = 0; i < _plateStack.Count; i++)
		{
			height += _plateStack[i].instanceMeshFilter.mesh.bounds.size.y;
		}

		return height;
	}

	/// <summary>
	/// Example: a height of 0.3 divided by 1.67 gives about 0.18.
	/// </summary>
	public float GetCurrentNormalizedHeight()
	{
		return GetCurrentHeight()/stackMaxHeight;
	}

	public bool IsStackFull()
	{
		return GetCurrentNormalizedHeight() >= 1.0f;
	}
	#endregion

	#region --------INIT-------
	public override void Init()
	{
		base.Init ();
	}

	/// <summary>
	/// Caches managers and animation curves, creates the plate list and records the tray and shadow
	/// rest poses; Tick and AddPlateToStack depend on all of these.
	/// </summary>
	public override void Setup ()
	{
		base.Setup ();
		_foodManager    = RootBehaviour<Game>.Instance.foodManager;
		_servingTool    = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.Serve) as ServingTool;

		_servingAudio   = AudioHub.restaurant.serving;

		_plateStack = new List<PresentationPlate>();

		//Plate fall setup
		_plateBounceCurve = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.fallingPlateBounceCurve;
		_plateBounceRotationCurve = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.fallingPlateBounceRotationCurve;
		_plateBounceWobbelingStrenght = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.fallingPlateBounceWobbelingStrenght;
		_stackRattleStrenghtCurve = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackRattleStrenghtCurve;
		_stackRattleRotationCurve = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackRattleRotationCurve;
		_stackRattleFalloff = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackRattleFalloff;

		//Calculate duration
		_plateBounceDuration = Mathf.Max (
			_plateBounceCurve.Duration(), 
			_plateBounceRotationCurve.Duration(),
			_stackRattleStrenghtCurve.Duration(), 
			_stackRattleRotationCurve.Duration());

		_fallingPlateWobbelingStrenght = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.fallingPlateWobbelingStrenght;
		_fallingPlateWobbelingStart = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.fallingPlateWobbelingStart;

		//Stack clearing ("Hand Out") animation setup
		_stackClearingHorizontalMovement = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackClearingHorizontalMovement;
		_stackClearingVerticalMovement = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackClearingVerticalMovement;
		// Only the horizontal curve sets this length; the tray return lasts this long and the
		// slide-out lasts this long plus the stagger.
		_stackClearingMovementDuration = _stackClearingHorizontalMovement.Duration();
		_stackClearingWobelingStrenght = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackClearingWobelingStrenght;
		_stackClearingStaggering = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackClearingStaggering;
		_stackClaeringPlateStart = this.transform.position;
		_stackClaeringPlateTarget = stackEndPos.position;

		//Save that tray position
		_stackTrayOrigPos = stackTrayTransform.position;
		_stackTrayOrigRot = stackTrayTransform.rotation;
		_stackTrayShadowOrigPos = stackTrayShadowTransform.position;
		_stackTrayShadowOrigRot = stackTrayShadowTransform.rotation;
	}
	#endregion

	/// <summary>
	/// A landing in FallingPlateTick sets _bounceTime to 0, and BounceTick runs after it, so the
	/// bounce begins in the same frame.
	/// </summary>
	public override void Tick ()
	{
		base.Tick ();
		LeaveStationTick ();
		FallingPlateTick ();
		BounceTick ();
	}

	#region -----------------------------LEAVE STATION
	/// <summary>
	/// Runs the slide-out only while no plate is being added; the clock does not advance during a
	/// fall or bounce. Each plate keeps its recorded y plus the shared hover offset, and x and z
	/// are interpolated unclamped, so curve values above 1 overshoot the end point.
	/// </summary>
	void LeaveStationTick()
	{
		if (_stackClearingMovementTime >= 0.0f && !IsAddingPlate())
		{
			_stackClearingMovementTime += Time.deltaTime;
			float plateOffset = _stackClearingVerticalMovement.Evaluate (_stackClearingMovementTime)*CLEAR_STACK_HOVER_HEIGHT;

			SetRandomy (_plateStack.Count);

			for (int i = 0; i < _plateStack.Count; i++)
			{
				PresentationPlate plate = _plateStack[i];

				//The stagger, some plates reaches target sooner than other
				float stagger = Mathf.Lerp (0.0f, CLEAR_STACK_STAGGER, _stackClearingStaggering.Evaluate (_stackClearingMovementTime));
				float localMovementTime = Mathf.Max (0.0f, _stackClearingMovementTime - (i * stagger));

				//Set start and end positions
				Vector3 startPos = _stackClaeringPlateStart;
				// heightInPlateStack is the world y of the plate's landing position, set in
				// AddPlateToStack.
				startPos.y = plate.heightInPlateStack + plateOffset;
				Vector3 endPos = _stackClaeringPlateTarget;
				endPos.y = plate.heightInPlateStack + plateOffset;

				//Lerp value
				float lerpValue = _stackClearingHorizontalMovement.Evaluate (localMovementTime);

				//Horizontal movement
				Vector3 pos = Vector3.LerpUnclamped (startPos, endPos, lerpValue);

				//Flip every other plate
				float sign = (i % 2 == 0) ? 1 : -1;

				//Get wobbling rotation, different per plate
				float angle = (Time.time*WOBBLE_FREQUENCY + GetRandomyValue()) * sign;
				// Odd-index plates get a negated phase and strength, so neighbouring plates tip in
				// opposite directions.
				float strenght = CLEAR_STACK_ANGLE * sign * _stackClearingWobelingStrenght.Evaluate(localMovementTime);
				Quaternion wobbling = Quaternion.Euler(Mathf.Sin(angle) * strenght, 0, Mathf.Cos(angle) * strenght);

				//Spinning delta
				float zSpin = Time.deltaTime * BOUNCE_ROTATION;

				// rotationInPlateStack is not changed here, so the small yaw offset is recomputed
				// from the frame time each frame and does not build up.
				Quaternion rot = wobbling * Quaternion.Euler (0, zSpin, 0) * plate.rotationInPlateStack;

				//Set pos and rot
				plate.instanceTransform.SetPositionAndRotation (pos, rot);
			}

			//Tray!
			MoveTrayAway (plateOffset);

			//Leaving
			float totalTime = _stackClearingMovementDuration + (_plateStack.Count * CLEAR_STACK_STAGGER);
			// The end time is the curve duration plus the full stagger of all plates; for example,
			// a 1 second curve and 5 plates give 1.05 seconds.
			if (_stackClearingMovementTime >= totalTime)
			{
				// The clock is reset before clearing, and the plate list is empty after
				// ClearStack_Internal.
				_stackClearingMovementTime = -1;

				//Remove all food on the place
				ClearStack_Internal ();

				//Make tray return
				_stackTrayReturnMovementTime = 0;

				//Tray sound
				if (RootBehaviour<Game>.Instance.stationManager.station != null && RootBehaviour<Game>.Instance.stationManager.station.type == StationType.Serving)
				{
					// The tray-in sound plays only when the current station is a serving station.
					AudioManager.PlayEffect (_servingAudio.servingTrayIn);
				}
			}
		}

		//Tray return
		if (_stackTrayReturnMovementTime >= 0.0f)
		{
			// The return runs whether or not a plate is being added, unlike the slide-out.
			_stackTrayReturnMovementTime += Time.deltaTime;
			MoveTrayBack ();
			// The return stops after the same duration as the slide-out curve, which leaves the
			// tray where that curve puts it at time 0.
			if (_stackTrayReturnMovementTime >= _stackClearingMovementDuration)
			{
				_stackTrayReturnMovementTime = -1.0f;
			}
		}
	}

	/// <summary>
	/// Moves the tray along the plates' horizontal curve with no stagger, from its rest pose toward
	/// the stack end, raised by the same hover offset. Its random phase is the next value drawn
	/// after all the plates' values.
	/// </summary>
	void MoveTrayAway (float currentExtraHeighr)
	{
		//Set start and end positions
		float time          = _stackClearingMovementTime;
		Vector3 startPos    = _stackTrayOrigPos;
		Vector3 endPos      = _stackClaeringPlateTarget;
		startPos.y = startPos.y + currentExtraHeighr;
		endPos.y   = endPos.y + currentExtraHeighr;

		//Lerp value
		float lerpValue = _stackClearingHorizontalMovement.Evaluate (time);

		//Horizontal movement
		Vector3 pos = Vector3.LerpUnclamped (startPos, endPos, lerpValue);

		//Get wobbling rotation, different per plate
		float angle = (Time.time*WOBBLE_FREQUENCY + GetRandomyValue());
		float strenght = CLEAR_STACK_ANGLE * _stackClearingWobelingStrenght.Evaluate(time);
		Quaternion wobbling = Quaternion.Euler(Mathf.Sin(angle) * strenght, 0, Mathf.Cos(angle) * strenght);

		//Spinning delta
		float zSpin = Time.deltaTime * BOUNCE_ROTATION;

		Quaternion rot = wobbling * Quaternion.Euler (0, zSpin, 0) * _stackTrayOrigRot;

		//Set pos and rot
		SetTrayPosition (pos, rot);
	}

	/// <summary>
	/// Evaluates every curve at the time remaining, so the slide-out plays backward. For example,
	/// with a 1 second duration, 0.25 seconds into the return the curves are read at 0.75.
	/// </summary>
	void MoveTrayBack ()
	{
		//Remaining time
		float time = _stackClearingMovementDuration - _stackTrayReturnMovementTime;

		//Set start and end positions
		float planeOffset         = _stackClearingVerticalMovement.Evaluate (time)*CLEAR_STACK_HOVER_HEIGHT;
		Vector3 startPos    = _stackTrayOrigPos;
		Vector3 endPos      = _stackClaeringPlateTarget;
		startPos.y = startPos.y + planeOffset;
		endPos.y = endPos.y + planeOffset;

		//Lerp value
		float lerpValue = _stackClearingHorizontalMovement.Evaluate (time);

		//Horizontal movement
		Vector3 pos = Vector3.LerpUnclamped (startPos, endPos, lerpValue);

		//Get wobbling rotation, different per plate
		float angle = (Time.time*WOBBLE_FREQUENCY + GetRandomyValue());
		float strenght = CLEAR_STACK_ANGLE * _stackClearingWobelingStrenght.Evaluate(time);
		Quaternion wobbling = Quaternion.Euler(Mathf.Sin(angle) * strenght, 0, Mathf.Cos(angle) * strenght);

		//Spinning delta
		float zSpin = Time.deltaTime * BOUNCE_ROTATION;

		Quaternion rot = wobbling * Quaternion.Euler (0, zSpin, 0)  * _stackTrayOrigRot;

		//Set pos and rot
		SetTrayPosition (pos, rot);
	}

	/// <summary>
	/// The shadow follows the tray in x and z at its original height and rotation. The shadow size
	/// curve is evaluated at how far the tray-to-shadow distance exceeds the resting distance; for
	/// a tray straight above its shadow, a lift of 0.1 reads the curve at 0.1.
	/// </summary>
	void SetTrayPosition (Vector3 newTrayPos, Quaternion newTrayRot)
	{
		//Tray
		stackTrayTransform.SetPositionAndRotation (newTrayPos, newTrayRot);

		//Shadow pos
		Vector3 shadowPos = newTrayPos; 
		shadowPos.y = _stackTrayShadowOrigPos.y;
		stackTrayShadowTransform.SetPositionAndRotation (shadowPos, _stackTrayShadowOrigRot);

		//Shadow scale
		float defaultDistance = Vector3.Distance (_stackTrayOrigPos, _stackTrayShadowOrigPos);
		float distance = Vector3.Distance (newTrayPos, shadowPos);
		float shadowSizeDifference = distance - defaultDistance;
		float shadowScale = RootBehaviour<Game>.Instance.animationCurveHub.plateStack.stackTrayShadowSize.Evaluate (shadowSizeDifference);
		stackTrayShadowTransform.localScale = Vector3.one * shadowScale;
	}
	#endregion

	#region -----------------------------FALLING PLATE
	/// <summary>
	/// Moves the plate with the average of the old and new speed over the frame, with speed growing
	/// by 18 per second; at 60 fps that adds about 0.3 per frame. MoveTowards never passes the
	/// target. Progress runs from 0 at the start to 1 at the target and drives both the rotation
	/// blend and the wobble fade.
	/// </summary>
	void FallingPlateTick ()
	{
		//Move plate down
		if (_fallingPlateTime >= 0 && _fallingPlate != null)
		{
			_fallingPlateTime += Time.deltaTime;

			//Move plate
			float oldSpeed = _fallingSpeed;
			_fallingSpeed += Time.deltaTime * PLATE_FALL_ACCELERATION;
			float actualSpeed = ((_fallingSpeed + oldSpeed) / 2.0f);
			var deltaMove = actualSpeed * Time.deltaTime;

			//The new position we should move to
			Vector3 pos = Vector3.MoveTowards (_fallingPlate.instanceTransform.position, _fallingPlateTargetPosition, deltaMove);

			//Calculate progress
			var progress = Vector3.Distance (pos, _fallingPlateTargetPosition);
			var progressNormalized = Mathf.Clamp01 (1.0f - (progress / _fallingPlateStartDistance));

			//Get stuff
			var angle = Time.time * WOBBLE_FREQUENCY;
			// Strength is the start curve at the elapsed time, times the strength curve at the
			// progress, times 2 degrees.
			float strength = _fallingPlateWobbelingStart.Evaluate (_fallingPlateTime) * _fallingPlateWobbelingStrenght.Evaluate (progressNormalized) * WOBBLE_ANGLE;
			Quaternion wobbling = Quaternion.Euler (Mathf.Sin (angle) * strength, 0, Mathf.Cos (angle) * strength);

			 //Get through Quaternion.Lerp as this gives more uniform somersaults
			Quaternion rot = wobbling * Quaternion.Lerp (_fallingPlateStartRotation, _fallingPlateTargetRotation, progressNormalized);

			// A plate within 0.01 units has landed: it snaps to the target pose, that rotation is
			// stored, and setting _bounceTime to 0 passes control to BounceTick.
			if (progress < CLEAR_STACK_STAGGER)
			{
				_fallingPlateTime = -1;

				//Bounce movement
				_bounceTime = 0;

				//Position
				pos = _fallingPlateTargetPosition;
				rot = _fallingPlateTargetRotation;
				_fallingPlate.rotationInPlateStack = rot;
			}

			//Set pos and rot
			_fallingPlate.instanceTransform.SetPositionAndRotation (pos, rot);
		}
	}

	/// <summary>
	/// Lifts the landed plate by the bounce curve scaled by its fall distance, so longer drops
	/// bounce higher, and adds wobble and yaw. Every frame it also rattles the plates below. At the
	/// end it stores the final rotation and releases _fallingPlate.
	/// </summary>
	void BounceTick()
	{
		if (_bounceTime >= 0 && _fallingPlate != null)
		{
			_bounceTime += Time.deltaTime;

			//Set falling plate pos
			float offsetY = _plateBounceCurve.Evaluate (_bounceTime) * _fallingPlateStartDistance;

			var angle = Time.time * WOBBLE_FREQUENCY;
			float strength = _plateBounceWobbelingStrenght.Evaluate (_bounceTime) * WOBBLE_ANGLE;
			Quaternion wobblingBounce = Quaternion.Euler (Mathf.Sin (angle) * strength, 0, Mathf.Cos (angle) * strength);
			float bounceRotation = _plateBounceRotationCurve.Evaluate (_bounceTime) * BOUNCE_ROTATION;
			Quaternion rotationBounce = Quaternion.Euler (0, bounceRotation, 0);

			//Position and rotation
			Vector3 pos = _fallingPlateTargetPosition + (Vector3.up * offsetY);
			Quaternion rot = wobblingBounce * rotationBounce * _fallingPlateTargetRotation;
			_fallingPlate.instanceTransform.SetPositionAndRotation (pos, rot);

			RattleStackTick ();

			if (_bounceTime >= _plateBounceDuration)
			{
				_fallingPlate.rotationInPlateStack = rot;
				_bounceTime = -1;
				_fallingPlate = null;
			}
		}
	}

	/// <summary>
	/// Only tips and yaws the plates below the newest one, not their positions. The amplitude comes
	/// from the falloff curve, indexed by depth below the previous top. On the final bounce frame,
	/// the yaw is saved into each plate's rotationInPlateStack, but the wobble is not.
	/// </summary>
	void RattleStackTick()
	{
		float dynamicWobblingMagnitude = _stackRattleStrenghtCurve.Evaluate (_bounceTime);
		float dynamicRotationMagnitude = _stackRattleRotationCurve.Evaluate (_bounceTime);

		SetRandomy (_plateStack.Count);

		//Run from old top down to the bottom
		//Skip the falling plate
		for (int i = _plateStack.Count - 2; i >= 0; i--)
		{
			//def get
			PresentationPlate plate = _plateStack[i];
			if (plate == _fallingPlate)
				continue;

			//Amplitude over stack!
			int persistentIndex = _plateStack.Count - 2 - i;
			float range = _stackRattleFalloff.Evaluate (persistentIndex);


			float angle = (Time.time*WOBBLE_FREQUENCY + GetRandomyValue());
			float strength = range * dynamicWobblingMagnitude * RATTLE_ANGLE;
			float rotation = (dynamicRotationMagnitude * range) * RATTLE_ROTATION;
			Quaternion wobbling = Quaternion.Euler(Mathf.Sin(angle) * strength, 0, Mathf.Cos(angle) * strength);
			// The two bottom plates only wobble; they never receive yaw.
			rotation = i < 2 ? 0 : rotation;
			Quaternion rotationZ = Quaternion.Euler (0, rotation, 0);

			//Set rotation
			Quaternion newLocalRot = rotationZ * plate.rotationInPlateStack;
			Quaternion rot = wobbling * newLocalRot;
			plate.instanceTransform.rotation = rot;

			//When done, set the resulting transfomrations to the plate
			if (_bounceTime >= _plateBounceDuration)
			{
				// BounceTick calls this method before it checks for the end, so the save happens
				// in the same frame as the bounce ends.
				plate.rotationInPlateStack = newLocalRot;
			}
		}
	}

	/// <summary>
	/// Computes the landing pose and starts the fall. The plate is added to the list at once, so
	/// GetCurrentHeight counts it while it is still falling. While the stack has three or fewer
	/// plates, the new plate lines up with the tray's forward or backward axis, whichever is
	/// closer; beyond that it gets a random yaw of up to ±45° on top of its upright heading.
	/// </summary>
	public void AddPlateToStack (PresentationPlate plate, List<Meal.FoodStack> foodstacks)
	{
		//Save off the current manipulated plate
		_fallingPlate = plate;
		if (_foodStacksOnPlate == null)
			_foodStacksOnPlate = new List<Meal.FoodStack>();
		if (foodstacks != null)
			_foodStacksOnPlate.AddRange (foodstacks);

		//Init fall
		_fallingPlateStartPosition = plate.instanceTransform.position;
		_fallingPlateStartRotation = plate.instanceTransform.rotation;

		//Get the height offset
		Quaternion rot = _fallingPlate.instanceTransform.rotation;
		// The plate is briefly set to an unrotated pose, so its bounds measure the distance from
		// its pivot down to its lowest point.
		_fallingPlate.instanceTransform.rotation = Quaternion.identity;
		var verticalDist = _fallingPlateStartPosition.y - _fallingPlate.instanceRenderer.bounds.min.y;
		_fallingPlate.instanceTransform.rotation = rot;

		//Get stack offset
		Vector3 stackOffset = this.transform.position;
		stackOffset.y = GetStackTopHeight();

		//New target position
		_fallingPlateTargetPosition = stackOffset + Vector3.up * verticalDist;
		// LeaveStationTick later uses this world y to keep the plate level during the slide-out.
		_fallingPlate.heightInPlateStack = stackOffset.y + verticalDist;

		//Position and rotation
		var randomY = UnityEngine.Random.Range (-RANDOM_ROTATION, RANDOM_ROTATION);
		Quaternion randomRotation = Quaternion.Euler (0, randomY, 0);
		// Tilts the plate so its up axis matches world up while keeping its heading.
		Quaternion localPlateRotation = Quaternion.FromToRotation (plate.instanceTransform.up, Vector3.up) * plate.instanceTransform.rotation;

		//Regular random rotation
		if (_plateStack.Count > 2)
		{
			_fallingPlateTargetRotation = randomRotation * localPlateRotation;
		}
		else
		{
			//Adapt plate and tray forward axes
			var planeToTrayForwardAngle = Vector3.Angle (plate.instanceTransform.forward, stackTrayTransform.forward);
			var planeToTrayBackwardAngle = Vector3.Angle (plate.instanceTransform.forward, -stackTrayTransform.forward);

			// Example: a plate facing 170° away from the tray's forward axis is 10° from its
			// backward axis, so it is turned 180°.
			if (planeToTrayForwardAngle > planeToTrayBackwardAngle)
			{
				_fallingPlateTargetRotation = Quaternion.Euler (0, 180, 0) * stackTrayTransform.rotation;
			}
			else
			{
				_fallingPlateTargetRotation = stackTrayTransform.rotation;
			}
		}

		//Start fall
		_fallingPlateTime = 0;

		//Set semi physical movement values
		_fallingSpeed = PLATE_FALL_ACCELERATION * Time.deltaTime;
		// FallingPlateTick uses this distance to normalize progress, and BounceTick uses it to
		// scale the bounce height.
		_fallingPlateStartDistance = Vector3.Distance (_fallingPlateStartPosition, _fallingPlateTargetPosition);

		//Add plate to list
		_plateStack.Add (_fallingPlate);
	}
	#endregion

	#region -----------------------OUTSIDE CONTROL
	public void OnServingStationEnd ()
	{
		if (_clearPlates)
			_leaveStationCountDown = CLEAR_PLATES_DELAY;
	}

	/// <summary>
	/// The slide starts only if plates exist, but the tray-out sound plays at a serving station
	/// either way.
	/// </summary>
	public void ClearStack ()
	{
		if (_plateStack.Count > 0)
		{
			_stackClearingMovementTime = 0;
		}

		if (RootBehaviour<Game>.Instance.stationManager.station != null && RootBehaviour<Game>.Instance.stationManager.station.type == StationType.Serving)
		{
			AudioManager.PlayEffect (_servingAudio.servingTrayOut);
		}
	}

	/// <summary>
	/// Detaches each tracked food stack, destroys its food instances, destroys every plate object
	/// and stops any fall.
	/// </summary>
	void ClearStack_Internal ()
	{
		// The food from every plate added since the last clear is tracked, because each
		// AddPlateToStack call appends to the list.
		if (_foodStacksOnPlate != null && _foodStacksOnPlate.Count > 0)
		{
			//Remove from visual parent on clearing food
			for (int j = _foodStacksOnPlate.Count - 1; j >= 0; j--)
			{
				Meal.FoodStack foodStack = _foodStacksOnPlate [j];
				foodStack.RemoveParent ();

				for (int i = foodStack.platingFoodStack.Count - 1; i >= 0; i--)
				{
					PlatingFood platingFood = foodStack.platingFoodStack [i];
					_foodManager.DestroyFoodInstance (platingFood.foodInstance, true);
				}
				foodStack.platingFoodStack.Clear ();
			}
			// Setting this to null lets the next AddPlateToStack start a fresh list.
			_foodStacksOnPlate = null;
		}

		if (_plateStack.Count > 0)
		{
			for (int i = _plateStack.Count - 1; i >= 0; i--)
			{
				PresentationPlate plate = _plateStack [i];
				GameObject.Destroy (plate.instanceGameObject);
			}
		}

		_plateStack.Clear ();
		// Clearing _fallingPlate also stops a running bounce, because BounceTick requires a
		// non-null plate.
		_fallingPlate = null;
		_fallingPlateTime = -1;
	}
	#endregion
}
