/*
 * Drives the character's Animator and the serving chair's Animator in lockstep. Every private
 * parameter setter loops over one list holding both, so triggers, bools, ints and floats stay the
 * same on each. Setup must run first: it caches the game managers, hashes every parameter and
 * state name once, and builds that list; LateSetup then attaches a phone flash effect when its
 * pivot is assigned. The query methods compare layer 0's current short name hash with the cached
 * state hashes. LateTick moves food picked up by PickUpFoodFromPlate toward foodPivot and pins a
 * plate taken by GrabPlate to platePivot, while ResetAnimator clears the parameters before forcing
 * idle.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CharacterAnimator : CharacterSubComponent
{
    [Header("References")]
    public Animator animator;

    [Header("EarSmoke")]
    public List<Transform> earSmokePivots;
    /// <summary>
    /// StartSweating spawns one sweat particle instance per pivot in this list, in the same way as
    /// the ear smoke pivots.
    /// </summary>
    public List<Transform> sweatPivots;

    [Header("Pivots")]
    public Transform characterPivot;
    public Transform mouthPivot;
    public Transform foodPivot;
    public Transform platePivot;

    [Header("Character C - Pivots")]
    public Transform phoneFlashPivot;

    private PathManager _pathManager;
    private CharacterManager _characterManager;
    private ServingStation _servingStation;
    private ParticleEffectsManager _particleEffectsManager;
    private FoodManager _foodManager;
    private FoodAudioController _foodAudioController;
    private AudioHubRestaurant.Serving _servingAudio;

    // Animators
    private List<Animator> _animators;
    /// <summary>
    /// Taken from the serving chair for this character in Setup; it receives every parameter
    /// written to the character animator.
    /// </summary>
    private Animator _chairAnimator;

    //AnimatorParams
    private int _idleBreakSelectionID;
    /// <summary>
    /// These parameter hashes are filled once in Setup by Animator.StringToHash, so the setters
    /// never look up strings; until Setup runs they are all zero.
    /// </summary>
    private int _plateReactionSelectionID;
    private int _normalReactionSelectionID;
    private int _normalReactionSelectionVariationID;
    private int _physicalReactionSelectionID;
    private int _superReactionSelectionID;
    private int _isPlateAtStationID;
    private int _isFoodOnPlateID;
    private int _isWalkingID;
    private int _isSkippingReactionID;
    private int _isSkippingPuttingAwayPlateID;
    private int _isLeavingID;
    private int _plateHeightBlendID;
    private int _chewingSpeedMultiplierID;
    private int _resetToIdleTriggerID;
    private int _forceWalkTriggerID;
    private int _pickUpFoodPieceSkippTriggerID;
    private int _pokeWhileCheingTriggerID;
    private int _reactToEmptyPlateTriggerID;
    private int _reactToPlateEnterTriggerID;
    private int _rectToPlateEnterCancelTriggerID;
    private int _chewingFinnishedTriggerID;
    private int _idleBreakTriggerID;
    private int _idlePokeTriggerID;
    private int _greatingStopTriggerID;
    private int _enterGreetStopTriggerID;
    private int _sitDownTriggerID;
    private int _idleToWalkTriggerID;
    private int _standUpTriggerID;
    private int _exitTriggerID;
    private int _earSmokeTriggerID;

    // AnimatorState runtime hashes
    private int _walkingStateID;
    /// <summary>
    /// State hashes are compared against shortNameHash in the queries, so they must be built from
    /// bare state names, not layer-qualified paths.
    /// </summary>
    private int _idleStateID;
    private int _idlePokeStateID;
    private int _idleBreakStateID;
    private int _reactToPlateEnterStateID;
    private int _chewingStateID;
    private int _pickUpFoodStateID;
    private int _idleToWalkingStateID;
    private int _sitDownStateID;
    private int _enteringGreetingStateID;
    private int _exitingStateID;
    private int _putPlateStateID;

    //Idle Breaks;
    private int _nextIdleBreakSelection;
    /// <summary>
    /// IdleBreaker cycles its selection through 0 to this count minus one, so with 2 the breaks
    /// alternate 0, 1, 0, 1.
    /// </summary>
    private const int NUMBER_OF_IDLE_BREAKS_ANIMATIONS = 2;

    // Normal reaction variations id's
    private const int NUMBER_OF_NORMAL_REACTIONS_VARIATIONS = 2;
    
    
    /// <summary>
    /// The front piece of the picked-up stack; while non-null, LateTick animates it toward
    /// foodPivot.
    /// </summary>
    private PlatingFood _pickedUpFood;
    /// <summary>
    /// Seconds since PickUpFoodFromPlate started the current food animation; LateTick feeds it to
    /// the position curve.
    /// </summary>
    private float _pickedUpFoodTime;
    private AnimationCurve _pickedUpFoodPositionCurve;
    /// <summary>
    /// Length of the position curve; the frame on which the elapsed time crosses it triggers the
    /// stack bounce and the grab sound once.
    /// </summary>
    private float _pickedUpFoodEatAnimationDuration;
    private Vector3 _pickupFoodStartLocation;
    private Vector3 _pickupFoodStartScale;
    /// <summary>
    /// Holds the caller's list itself rather than a copy; PickedUpFoodEaten sets it to null.
    /// </summary>
    private List<PlatingFood> _pickedUpFoodStack = new List<PlatingFood>();

    // Grab plates events
    private readonly Quaternion EAR_SMOKE_ROTATION_FIX = Quaternion.Euler(0f, 180f, 0f);
    /// <summary>
    /// Non-null while a plate is held; LateTick snaps it to platePivot each tick until DropPlate
    /// clears it.
    /// </summary>
    [System.NonSerialized] private PresentationPlate _pickedUpPlate;
    private Vector3 _pickedUpPlateLocaltoHand;           // Plate position relative to the pivot - Localspace to hand pivot space
    private Quaternion _pickedUpPlateLocaltoHandRotation; // Plate rotation relative to the pivot - Localspace to hand pivot space
    private float _picketUpPlateTime;
    [Header("Grab plates events")]
    [Range(0f, 2f)] public float puttingPlateOnPileGrabTime = 0.2f;
    [Range(0f, 2f)] public float puttingPlateOnPileDropTime = 0.4f;

    /// <summary>
    /// Set by OpenDoor and CloseDoor so that CloseDoorIfOpen only closes a door this character
    /// opened.
    /// </summary>
    private bool _isDoorOpen = false;

    // C -Charcter
    private ParticleSystem _phoneFlashSystem;
    

    #region Querries

    /// <summary>
    /// Reads layer 0 only; while a transition is running, Unity still reports the source state as
    /// current.
    /// </summary>
    public bool IsWalking()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _walkingStateID;
    }

    /// <summary>
    /// True for any of the three idle variants: default loop, poke, or break.
    /// </summary>
    public bool IsIdeling()
    {

        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        bool isDefaultIdling = state.shortNameHash == _idleStateID;
        bool isPokeIdling = state.shortNameHash == _idlePokeStateID;
        bool isBreakIdling = state.shortNameHash == _idleBreakStateID;

        return isDefaultIdling || isPokeIdling || isBreakIdling;
    }

    /// <summary>
    /// True only in the default idle loop when no transition into break or poke is underway; with
    /// no transition, the next-state info matches neither hash, so the check passes.
    /// </summary>
    public bool IsNormalIdeling()
    {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo nextState = animator.GetNextAnimatorStateInfo(0);
        bool isNormalIdling = state.shortNameHash == _idleStateID && nextState.shortNameHash != _idleBreakStateID && nextState.shortNameHash != _idlePokeStateID;
        return isNormalIdling;
    }

    public bool IsReactingToPlateEnter()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _reactToPlateEnterStateID;
    }

    public bool IsChewing()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _chewingStateID;
    }
      
    public bool IsIdelingToWalk()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _idleToWalkingStateID;
    }


    public bool IsEnteringAndGreeting()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _enteringGreetingStateID;
    }

    public bool IsSittingDown()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _sitDownStateID;
    }

    public bool IsPuttingPlateOnPile()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _putPlateStateID;
    }

    /// <summary>
    /// Counts both the entering-and-greeting state and the exiting state as using the door.
    /// </summary>
    public bool IsUsingDoor()
    {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        bool isEnteringOrGreeting = state.shortNameHash == _enteringGreetingStateID;
        bool isExitintg = state.shortNameHash == _exitingStateID; 
        return isEnteringOrGreeting || isExitintg;
    }
    #endregion Querries

    #region Setup & Update

    /// <summary>
    /// Must run before any setter or query, because the cached hashes and the _animators list are
    /// built here, and the list is built last.
    /// </summary>
    public override void Setup()
    {
        base.Setup();
        _pathManager = RootBehaviour<Game>.Instance.pathManager;
        _characterManager = RootBehaviour<Game>.Instance.characterManager;
        _servingStation = RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.Serving) as ServingStation;
        _particleEffectsManager = RootBehaviour<Game>.Instance.particleEffectsManager;
        _foodManager = RootBehaviour<Game>.Instance.foodManager;
        _foodAudioController = RootBehaviour<Game>.Instance.foodAudioController;
        _servingAudio = AudioHub.restaurant.serving;


        // These strings must match the Animator Controller's parameter names exactly, including
        // case; for example, IdleBreakSelection starts with a capital letter.
        _plateReactionSelectionID = Animator.StringToHash("plateReactionSelection");
        _normalReactionSelectionID = Animator.StringToHash("normalReactionSelection");
        _normalReactionSelectionVariationID = Animator.StringToHash("normalReactionSelectionVariation");
        _physicalReactionSelectionID = Animator.StringToHash("physicalReactionSelection");
        _superReactionSelectionID = Animator.StringToHash("superReactionSelection");
        _isPlateAtStationID = Animator.StringToHash("isPlateAtStation");
        _isFoodOnPlateID = Animator.StringToHash("isFoodOnPlate");
        _isWalkingID = Animator.StringToHash("isWalking");
        _isSkippingReactionID = Animator.StringToHash("isSkippingReaction");
        _isSkippingPuttingAwayPlateID = Animator.StringToHash("isSkippingPuttingAwayPlate");
        _isLeavingID = Animator.StringToHash("isLeaving");
        _plateHeightBlendID = Animator.StringToHash("plateHeightBlend");
        _chewingSpeedMultiplierID = Animator.StringToHash("chewingSpeedMultiplier");

        _resetToIdleTriggerID = Animator.StringToHash("resetToIdleTrigger");
        _forceWalkTriggerID = Animator.StringToHash("forceWalkTrigger");
        _idleBreakTriggerID = Animator.StringToHash("idleBreakTrigger");
        _idleBreakSelectionID = Animator.StringToHash("IdleBreakSelection");
        _idlePokeTriggerID = Animator.StringToHash("idlePokeTrigger");
        _pickUpFoodPieceSkippTriggerID = Animator.StringToHash("pickUpFoodPieceSkippTrigger");
        _pokeWhileCheingTriggerID = Animator.StringToHash("pokeWhileChewingTrigger");
        _reactToEmptyPlateTriggerID = Animator.StringToHash("reactToEmptyPlate");
        _reactToPlateEnterTriggerID = Animator.StringToHash("plateEnterTrigger");
        _rectToPlateEnterCancelTriggerID = Animator.StringToHash("plateEnterCancelTrigger");
        _chewingFinnishedTriggerID = Animator.StringToHash("chewingFinnishedTrigger");

        _enterGreetStopTriggerID = Animator.StringToHash("enterGreetStopTrigger");
        _sitDownTriggerID = Animator.StringToHash("sitDownTrigger");
        _greatingStopTriggerID = Animator.StringToHash("greetStopTrigger");
        _idleToWalkTriggerID = Animator.StringToHash("idleToWalkTrigger");
        _standUpTriggerID = Animator.StringToHash("standUpTrigger");
        _exitTriggerID = Animator.StringToHash("exitTrigger");

        _earSmokeTriggerID = Animator.StringToHash("Trigger");


        // State names are hashed as short names to match AnimatorStateInfo.shortNameHash in the
        // queries above.
        _walkingStateID = Animator.StringToHash("walk_loop");
        _reactToPlateEnterStateID = Animator.StringToHash("react_plate_enter");
        _chewingStateID = Animator.StringToHash("chewing_loop");

        _idleStateID = Animator.StringToHash("Idle_default_loop");
        _idleBreakStateID = Animator.StringToHash("idle_break");
        _idlePokeStateID = Animator.StringToHash("Idle_poke_a");

        _pickUpFoodStateID = Animator.StringToHash("pick_up_food");
        _idleToWalkingStateID = Animator.StringToHash("idle_to_walk");
        _enteringGreetingStateID = Animator.StringToHash("enter_greet_stop_to_idle");
        _exitingStateID = Animator.StringToHash("exit_restaurant_a");
        _sitDownStateID = Animator.StringToHash("walk_sit_down");
        _putPlateStateID = Animator.StringToHash("put_plate_pile");

        // The curve's Duration() fixes the moment in LateTick when the food counts as having
        // arrived, which fires the bounce and the grab sound.
        _pickedUpFoodPositionCurve = RootBehaviour<Game>.Instance.animationCurveHub.character.eatFoodPositionCurve;
        _pickedUpFoodEatAnimationDuration = _pickedUpFoodPositionCurve.Duration();

        _chairAnimator = _characterManager.servingChair.GetAnimator(character);

        // The character animator comes first, then the chair; every SetTrigger, SetBool,
        // SetInteger and SetFloat call writes to both.
        _animators = new List<Animator>() {
            animator,
            _chairAnimator
        };
    }

    public override void LateSetup()
    {
        base.LateSetup();
        // Only characters that have a phone flash pivot get a flash particle system.
        if(phoneFlashPivot != null)
        {
            // The flash system is fetched once and parented to the pivot here; CameraFlash parents
            // it again before each play.
            _phoneFlashSystem = _particleEffectsManager.GetParticleFx(EffectType.PhoneFlash).GetParticleSystem();
            _phoneFlashSystem.transform.ParentAndReset(phoneFlashPivot);
        }
    }

    public override void Tick()
    {
        base.Tick();
    }

    /// <summary>
    /// Reads foodPivot and platePivot afresh on each call, so the carried food and plate follow
    /// whatever pose the animation has given those pivots.
    /// </summary>
    public override void LateTick()
    {
        base.LateTick();


        // Animating Picked Up Food
        if(_pickedUpFood != null)
        {
            float prevTime = _pickedUpFoodTime;
            _pickedUpFoodTime += Time.deltaTime;
            Vector3 pickupFoodEndLocation = foodPivot.position;
            // The end point is read again each tick, so the food follows the moving hand; the
            // curve value weights a Lerp from the start position, and Lerp clamps its weight to
            // the range 0 to 1.
            Vector3 currentLocation = Vector3.Lerp(_pickupFoodStartLocation, pickupFoodEndLocation, _pickedUpFoodPositionCurve.Evaluate(_pickedUpFoodTime));
            _pickedUpFood.transform.position = currentLocation;
           
            // The food scale is the pivot's local scale multiplied component by component with the
            // scale at pickup; for example, a start scale of (2,2,2) and a pivot at 0.5 give
            // (1,1,1), so shrinking the pivot shrinks the food.
            Vector3 toScale = foodPivot.localScale;
            toScale.Scale(_pickupFoodStartScale);
            _pickedUpFood.transform.localScale = toScale;
         
            // Fires on one frame only: with a duration of 0.6, a previous time of 0.58 and a new
            // time of 0.61 pass the check, but on the next frame the previous time of 0.61 is no
            // longer below 0.6.
            if (prevTime < _pickedUpFoodEatAnimationDuration && _pickedUpFoodTime >= _pickedUpFoodEatAnimationDuration)
            {
                // Every piece in the stack bounces, including the picked piece at index 0.
                for (int i= 0; i< _pickedUpFoodStack.Count; i++)
                {
                    PlatingFood food = _pickedUpFoodStack[i];
                    food.BounceImpact(0.5f, 0.6f); 
                }
                _foodAudioController.PlayFoodGrab(_pickedUpFood.foodInstance);

            }
      
            // When the pivot's scale magnitude drops below 0.01, the food counts as eaten; for
            // example, (0.005,0.005,0.005) has a magnitude of about 0.0087, which ends the
            // animation with particles.
            if (foodPivot.localScale.magnitude < 0.01f)
            {
                PickedUpFoodEaten(true);
            }
        }

        // Animating Picked Up Plate
        if (_pickedUpPlate != null)
        {
            _picketUpPlateTime += Time.deltaTime;

            // The world pose is rebuilt from the hand-local offset saved in GrabPlate, so the
            // plate keeps the offset it had at grab time as the hand moves.
            Vector3 plateEndLocation = platePivot.TransformPoint(_pickedUpPlateLocaltoHand);
            Quaternion plateEndRotation = platePivot.rotation * _pickedUpPlateLocaltoHandRotation;

            _pickedUpPlate.instanceTransform.SetPositionAndRotation(plateEndLocation, plateEndRotation);
        }

    }

    #endregion Updates - Setup

    public void OnCharacterDeactivate()
    {
        CloseDoorIfOpen();
    }

    /// <summary>
    /// Closes the door only when this character's OpenDoor left it open; it passes false as the
    /// second argument, where CloseDoor passes true.
    /// </summary>
    public void CloseDoorIfOpen()
    {
        if (_isDoorOpen)
        {
            _characterManager.backgroundDoor.OpenCloseDoor(false, false);
        }
    }

    /// <summary>
    /// The list is stored even when it is null or empty, but the animation only starts when its
    /// first element is non-null.
    /// </summary>
    public void PickUpFoodFromPlate(List<PlatingFood> foodStack)
    {
        _pickedUpFoodStack = foodStack;

        if(_pickedUpFoodStack != null && _pickedUpFoodStack.Count > 0)
        {
            _pickedUpFood = _pickedUpFoodStack[0];

            if (_pickedUpFood != null)
            {
                _pickupFoodStartLocation = _pickedUpFood.transform.position;
                _pickupFoodStartScale = _pickedUpFood.transform.localScale;
                _pickedUpFoodTime = 0;

                for (int i = 0; i < _pickedUpFoodStack.Count; i++)
                {
                    PlatingFood food = _pickedUpFoodStack[i];
                    // The height factor is i divided by the stack count; with 4 pieces it gives 0,
                    // 0.25, 0.5 and 0.75, so jump durations are 1, 1.2, 1.4 and 1.6 seconds, and
                    // jump heights are the curve value times 0.2.
                    float stackFoodHeightFactor = (float)i / (float)_pickedUpFoodStack.Count;
                    float jumpAmount = RootBehaviour<Game>.Instance.animationCurveHub.plating.platingStackJumpAmountCurve.Evaluate(stackFoodHeightFactor) * 0.2f;
                    float jumpDuration = 1f + (stackFoodHeightFactor * 0.8f);

                    food.JumpUp(jumpAmount, jumpDuration);

                }
            }
        }
    }


    /// <summary>
    /// Clearing both references stops the LateTick food animation before the behaviour hides the
    /// piece.
    /// </summary>
    public void PickedUpFoodEaten(bool spawnFoodParticles)
    {
        _pickedUpFood = null;
        _pickedUpFoodStack = null;
        character.characterBehavior.HidePickedUpFood(spawnFoodParticles);
    }

    public void PickUpFoodPieceSkipp()
    {
        // Sets the skip trigger on the character and the chair together; ResetPickUpFoodPieceSkipp
        // clears it.
        SetTrigger(_pickUpFoodPieceSkippTriggerID);
    }

    public void ResetPickUpFoodPieceSkipp()
    {
        ResetTrigger(_pickUpFoodPieceSkippTriggerID);
    }

    public void PokeWhileChewing()
    {
        // The poke trigger and the eating poke sound are fired together.
        SetTrigger(_pokeWhileCheingTriggerID);
        character.characterAudio.PokeEating();
    }

    public void ResetPokeWhileChewingTrigger()
    {
        ResetTrigger(_pokeWhileCheingTriggerID);
    }

    /// <summary>
    /// Clears both pickup-related triggers so that neither is left pending for a later pickup.
    /// </summary>
    public void ResetPickUpFood()
    {
        ResetPickUpFoodPieceSkipp();
        ResetPokeWhileChewingTrigger();
    }

    /// <summary>
    /// Saves the plate's pose in platePivot's local space: the position through
    /// InverseTransformPoint, and the rotation as the inverse pivot rotation times the plate
    /// rotation. LateTick reverses this with TransformPoint and pivot rotation times the local
    /// rotation.
    /// </summary>
    public void GrabPlate(PresentationPlate plate)
    {
        _pickedUpPlate = plate;

        // Testing local to local point
        _pickedUpPlateLocaltoHand = platePivot.InverseTransformPoint(_pickedUpPlate.instanceTransform.position);
        _pickedUpPlateLocaltoHandRotation = Quaternion.Inverse(platePivot.rotation) * _pickedUpPlate.instanceTransform.rotation;

        _picketUpPlateTime = 0f;

        // Wood plates play the wood grab clip; every other plate type plays the porcelain clip.
        float volume = character.characterAudio.GetAudioVolume() * 0.8f; // Grabbing a plate should be slightly lower priority than other character sounds
        float pan = character.characterAudio.GetAudioPan();
        AudioManager.PlayEffect(_pickedUpPlate.plateType == PresentationPlate.PlateType.Wood ?
                                _servingAudio.plateGrabWood :
                                _servingAudio.plateGrabPorcelain, pan, volume);
    }


    /// <summary>
    /// A plate must be held, because its plateType is read for the impact sound before the
    /// reference is cleared.
    /// </summary>
    public void DropPlate()
    {
        float volume = character.characterAudio.GetAudioVolume() * 0.8f;
        float pan = character.characterAudio.GetAudioPan();
        AudioManager.PlayEffect(_pickedUpPlate.plateType == PresentationPlate.PlateType.Wood ?
                                _servingAudio.plateImpactWood :
                                _servingAudio.plateImpactPorcelain, pan, volume);

        _pickedUpPlate = null;
        // A value of -1 marks that no plate is held; GrabPlate restarts the timer at 0.
        _picketUpPlateTime = -1f;
    }

    public void ChewCompleted()
    {
        SetTrigger(_chewingFinnishedTriggerID);
    }

    public void SetChewingMultiplier(float chewingMultiplier)
    {
        SetFloat(_chewingSpeedMultiplierID, chewingMultiplier);
    }

    /// <summary>
    /// Clears the chew-finished trigger and sets the chewing speed multiplier back to 1.
    /// </summary>
    public void ResetChewing()
    {
        ResetTrigger(_chewingFinnishedTriggerID);
        SetChewingMultiplier(1);
    }

    public void SetSkippReaction(bool skippReaction)
    {
        SetBool(_isSkippingReactionID, skippReaction);
    }

    public void SetPlateReaction(CharacterPlateReaction plateReaction)
    {
        // The enum is passed as its integer value, and the plate reaction is also reported to
        // Tracking with both food reactions set to None.
        SetInteger(_plateReactionSelectionID, ((int)plateReaction));
        CharacterPlateReaction registerplateReaction = ((CharacterPlateReaction)plateReaction);
        Tracking.RegisterFoodReaction(CharacterFoodNormalReaction.None, CharacterFoodPhysicallReaction.None, registerplateReaction);
    }

    public void SetFoodReaction(CharacterFoodNormalReaction normalReaction, CharacterFoodPhysicallReaction physicalReaction, CharacterFoodSuperReaction superReaction)
    {
        SetInteger(_normalReactionSelectionID, ((int)normalReaction));
        SetInteger(_physicalReactionSelectionID, ((int)physicalReaction));
        SetInteger(_superReactionSelectionID, ((int)superReaction));
        // Random.Range with integer arguments excludes the maximum, so the variation is 0 or 1.
        int normalReactionVariation = UnityEngine.Random.Range(0, NUMBER_OF_NORMAL_REACTIONS_VARIATIONS);
        SetInteger(_normalReactionSelectionVariationID, normalReactionVariation);
    }

    public void ReactToPlateEnter()
    {
        SetTrigger(_reactToPlateEnterTriggerID);
    }
    public void CancelReactToPlateEnter()
    {
        SetTrigger(_rectToPlateEnterCancelTriggerID);
    }
    /// <summary>
    /// Fires the plate-enter trigger and the empty-plate trigger together, so the same entry path
    /// starts with the empty-plate branch armed.
    /// </summary>
    public void ReactToEmptyPlate()
    {
        SetTrigger(_reactToPlateEnterTriggerID);
        SetTrigger(_reactToEmptyPlateTriggerID);
    }

    public void ResetReactToEmptyPlate()
    {
        ResetTrigger(_reactToEmptyPlateTriggerID);
    }

    /// <summary>
    /// The value -1 marks that no reaction is selected for each of the plate, normal, physical and
    /// super reactions; the skip flag and the plate-enter triggers are cleared at the same time.
    /// </summary>
    public void ResetFoodReaction()
    {
        SetSkippReaction(false);
        ResetTrigger(_chewingFinnishedTriggerID);
        ResetTrigger(_reactToPlateEnterTriggerID);
        ResetTrigger(_rectToPlateEnterCancelTriggerID);
        SetInteger(_plateReactionSelectionID, -1);
        SetInteger(_normalReactionSelectionID, -1);
        SetInteger(_physicalReactionSelectionID, -1);
        SetInteger(_superReactionSelectionID, -1);
    }
    public void SetFoodOnPlate(bool foodAtPlate)
    {
        SetBool(_isFoodOnPlateID, foodAtPlate);
    }

    public void SetPlateAtStation(bool atStation)
    {
        SetBool(_isPlateAtStationID, atStation);
    }

    /// <summary>
    /// Clears both plate-position flags, the food-on-plate bool and the plate-at-station bool.
    /// </summary>
    public void ResetFoodPositions()
    {
        SetFoodOnPlate(false);
        SetPlateAtStation(false);
    }

    public void SetIsSkippingPuttingAwayPlate(bool isSkippingPuttingAwayPlate)
    {
        SetBool(_isSkippingPuttingAwayPlateID, isSkippingPuttingAwayPlate);
    }

    public void ResetIsSkippingPuttingAwayPlate()
    {
        SetIsSkippingPuttingAwayPlate(false);
    }

    public void SetIsLeaving(bool isLeaving)
    {
        SetBool(_isLeavingID, isLeaving);
    }

    public void ResetIsLeaving()
    {
        SetIsLeaving(false);
    }

    public void SetWalking(bool isWalking)
    {
        SetBool(_isWalkingID, isWalking);
    }

    /// <summary>
    /// Each locomotion trigger is paired with an isWalking value that matches the motion it starts:
    /// walking for force walk, idle-to-walk and stand up; stopped for the greeting stops and sit
    /// down.
    /// </summary>
    public void ForceWalking()
    {
        SetTrigger(_forceWalkTriggerID);
        SetWalking(true);
    }
    public void StopWithGreeting()
    {
        SetTrigger(_greatingStopTriggerID);
        SetWalking(false);
    }

    public void EnterGreetandStop()
    {
        SetTrigger(_enterGreetStopTriggerID);
        SetWalking(false);
    }

    public void SitDown()
    {
        SetTrigger(_sitDownTriggerID);
        SetWalking(false);
    }

    public void IdleToWalk()
    {
        SetTrigger(_idleToWalkTriggerID);
        SetWalking(true);
    }

    public void StandUp()
    {
        SetTrigger(_standUpTriggerID);
        SetWalking(true);
    }

    /// <summary>
    /// Unlike the other locomotion calls, this leaves isWalking unchanged.
    /// </summary>
    public void ExitResturant()
    {
        SetTrigger(_exitTriggerID);
    }

    /// <summary>
    /// Clears isWalking and the greeting, sit-down, idle-to-walk, stand-up and exit triggers.
    /// </summary>
    public void ResetWalking()
    {
        SetBool(_isWalkingID, false);
        ResetTrigger(_greatingStopTriggerID);
        ResetTrigger(_enterGreetStopTriggerID);
        ResetTrigger(_sitDownTriggerID);
        ResetTrigger(_idleToWalkTriggerID);
        ResetTrigger(_standUpTriggerID);
        ResetTrigger(_exitTriggerID);
    }

    /// <summary>
    /// The current selection is written before the trigger fires, then it advances; starting at 0,
    /// the calls play break 0, then 1, then 0 again.
    /// </summary>
    public void IdleBreaker()
    {
        SetInteger(_idleBreakSelectionID, _nextIdleBreakSelection);
        SetTrigger(_idleBreakTriggerID);
        _nextIdleBreakSelection = (_nextIdleBreakSelection + 1) % NUMBER_OF_IDLE_BREAKS_ANIMATIONS;
    }

    public void IdlePoke()
    {
        SetTrigger(_idlePokeTriggerID);
        // The poke trigger and the poke sound are fired together.
        character.characterAudio.Poke();
    }

    public void ResetIdleBreakers()
    {
        ResetTrigger(_idleBreakTriggerID);
        ResetTrigger(_idlePokeTriggerID);
    }


    /// <summary>
    /// The value is clamped to the range 0 to 1 before blending; for example, 1.3 becomes 1 and
    /// -0.2 becomes 0.
    /// </summary>
    public void SetPlateStackHeight(float plateHeight)
    {
        SetFloat(_plateHeightBlendID, Mathf.Clamp01(plateHeight));
    }

    public void ResetPlateStackHeight()
    {
        SetFloat(_plateHeightBlendID, 0f);
    }

    /// <summary>
    /// Clears every parameter group before firing resetToIdle, so no stale trigger or selection
    /// carries into the forced idle; the door flag is cleared here without any call to the door
    /// itself.
    /// </summary>
    public void ResetAnimator()
    {
        ResetReactToEmptyPlate();
        ResetFoodReaction();
        ResetFoodPositions();
        ResetIdleBreakers();
        ResetWalking();
        ResetIsLeaving();
        ResetIsSkippingPuttingAwayPlate();
        ResetPlateStackHeight();
        ResetChewing();
        ResetPickUpFood();
        SetTrigger(_resetToIdleTriggerID);
        this._isDoorOpen = false;
    }

    #region Reading Events
    public void StartEarSmoke()
    {
        // Each call fetches a new particle instance per pivot, resets it onto the pivot and plays
        // it.
        if (earSmokePivots.Count > 0 )
        {
            for (int i = 0; i < earSmokePivots.Count; i++)
            {
                Transform pivot = earSmokePivots[i];
                ParticleSystem smoke = _particleEffectsManager.GetParticleFx(EffectType.CharacterEarSmoke).GetParticleSystem();
                smoke.transform.ParentAndReset(pivot);
                smoke.Play();
            }
        }
    }

    public void StartSweating()
    {
        // Sweat instances are fetched, reset onto each pivot and played, the same way as ear
        // smoke.
        if (sweatPivots.Count > 0)
        {
            for (int i = 0; i < sweatPivots.Count; i++)
            {
                Transform pivot = sweatPivots[i];
                ParticleSystem sweat = _particleEffectsManager.GetParticleFx(EffectType.CharacterSweat).GetParticleSystem();
                sweat.transform.ParentAndReset(pivot);
                sweat.Play();
            }
        }
    }

    public void RattleChopstickHolder()
    {
        // Rattles the station's chopstick holder and plays the chopstick grab sound at 0.8 of the
        // character's volume, at the character's pan.
        _servingStation.chopStickHolder.Rattle();
        float volume = character.characterAudio.GetAudioVolume() * 0.8f;
        float pan = character.characterAudio.GetAudioPan();
        AudioManager.PlayEffect(_servingAudio.chopsticksGrab, pan, volume);
    }

    /// <summary>
    /// Marks the door as open so that OnCharacterDeactivate can close it through CloseDoorIfOpen.
    /// </summary>
    public void OpenDoor()
    {
        _characterManager.backgroundDoor.OpenCloseDoor(true, true);
        this._isDoorOpen = true;
    }

    public void CloseDoor()
    {
        _characterManager.backgroundDoor.OpenCloseDoor(false, true);
        this._isDoorOpen = false;
    }

    public void PickingUpChopsticksFromPocket()
    {
        // Hides the chopsticks in the breast pocket while they are in hand;
        // PutingDownChopstickInPocket shows them again.
        character.characterRenderer.SetBreastpocketChopSticksRenderer(false);
    }

    public void PutingDownChopstickInPocket()
    {
        character.characterRenderer.SetBreastpocketChopSticksRenderer(true);
    }

    /// <summary>
    /// Needs the system created in LateSetup. ParentAndReset puts it back on the pivot, then
    /// forward moves it -0.065 along local Z and turns it 180 degrees about Y, while back and any
    /// other value keep the pivot's own pose.
    /// </summary>
    public void CameraFlash(CharacterCFlashDirection flashDirection)
    {
        _phoneFlashSystem.transform.ParentAndReset(phoneFlashPivot);

        switch (flashDirection)
        {
            case CharacterCFlashDirection.forward:
                _phoneFlashSystem.transform.localPosition = new Vector3(0, 0, -0.065f);
                _phoneFlashSystem.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                break;
            case CharacterCFlashDirection.back:
                _phoneFlashSystem.transform.localPosition = Vector3.zero;
                _phoneFlashSystem.transform.localRotation = Quaternion.identity;
                break;
            default:
                _phoneFlashSystem.transform.localPosition = Vector3.zero;
                _phoneFlashSystem.transform.localRotation = Quaternion.identity;
                break;
        }

        _phoneFlashSystem.Play();
    }

    #endregion Reading Events

    #region Animator Param Setters

    /// <summary>
    /// Changes which animators the setters write to; an animator removed from the list keeps the
    /// values it last received.
    /// </summary>
    private void AddAnimator(Animator anim)
    {
        _animators.Add(anim);
    }

    private void RemoveAnimator(Animator anim)
    {
        _animators.Remove(anim);
    }

    /// <summary>
    /// Each parameter setter writes the same hash and value to every animator in _animators, in
    /// list order.
    /// </summary>
    private void SetTrigger(int id)
    {
        for (int i = 0; i < _animators.Count; i++)
        {
            _animators[i].SetTrigger(id);
        }
    }

    private void ResetTrigger(int id)
    {
        for (int i = 0; i < _animators.Count; i++)
        {
            _animators[i].ResetTrigger(id);
        }
    }

    private void SetBool(int id, bool boolean)
    {
        for (int i = 0; i < _animators.Count; i++)
        {
            _animators[i].SetBool(id, boolean);
        }
    }

    private void SetInteger(int id, int integer)
    {
        for (int i = 0; i < _animators.Count; i++)
        {
            _animators[i].SetInteger(id, integer);
        }
    }

    private void SetFloat(int id, float floatpoint)
    {
        for (int i = 0; i < _animators.Count; i++)
        {
            _animators[i].SetFloat(id, floatpoint);
        }
    }

    /// <summary>
    /// Writes the food reaction selections, with the super reaction set to None, then fires a
    /// trigger whose name is hashed on each call.
    /// </summary>
    public void TriggerAnimation(CharacterFoodNormalReaction normalReaction, CharacterFoodPhysicallReaction physicallReaction)
    {
        SetFoodReaction(normalReaction, physicallReaction, CharacterFoodSuperReaction.None);
        SetTrigger(Animator.StringToHash("marketingFoodAnimation"));
    }

    /// <summary>
    /// Goes through SetPlateReaction, so the plate reaction is also reported to Tracking before the
    /// trigger fires.
    /// </summary>
    public void TriggerPlateAnimation(CharacterPlateReaction plateReaction)
    {
        SetPlateReaction(plateReaction);
        SetTrigger(Animator.StringToHash("marketingPlateAnimation"));
    }

    #endregion Set Animator Param
}
