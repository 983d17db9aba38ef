/*
 * Drives one restaurant guest through a visit as a state machine. The guest enters, waits at the
 * fridge, walks to the serving seat, waits for food, eats, and then exits through the door. Tick
 * runs each frame and advances the state from locomotion and animator queries. The public event
 * methods are called when animations reach key points, and they push the machine forward from
 * there. The character manager supplies the previously served guest, whose exit progress decides
 * when this guest may take the seat. Setup must run before Tick, because every collaborator
 * reference is fetched there.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class CharacterBehavior : CharacterSubComponent
{
    /// <summary>
    /// A path parameter from 0 to 1, not seconds. It is the point on the serving path where a guest
    /// who is called early is placed. It is also the cut-off below which a guest already on that
    /// path is jumped forward.
    /// </summary>
    private const float SERVING_STATION_SKIPP_START_TIME = 0.7f;
    /// <summary>
    /// The path parameter the previous guest must have reached on its exit path before the next
    /// guest may be sent to the seat.
    /// </summary>
    private const float LEAVING_CHARACHTER_LEAVING_WALKING_LENGHT = 0.3f;
    /// <summary>
    /// Seconds a guest lingers at the fridge, while the player is at another station, before
    /// heading for the serving seat.
    /// </summary>
    private const float WAIT_AT_FRIDGE_TIME = 1f;
    
    /// <summary>
    /// The visit phases in order. None is the state after ResetCharacter, and Exited covers the
    /// final walk after the door until the character is deactivated.
    /// </summary>
    public enum CharacterSate
    {
        None,
        Entering,
        WaitingAtFridge,
        MovingToServing,
        WaitingForFood,
        Eating,
        Exiting,
        Exited
    }

    private CharacterBehavior.CharacterSate _characterSate;
    private float _charachterStateTime;
    [NonSerialized]
    private PathManager _pathManager;
    [NonSerialized]
    private CharacterManager _characterManager;
    [NonSerialized]
    private FoodManager _foodManager;
    [NonSerialized]
    private FoodAudioController _foodAudioController;
    [NonSerialized]
    private ServingTool _servingTool;
    [NonSerialized]
    private PlateStack _plateStack;
    [NonSerialized]
    private CharacterAnimator _characterAnimator;
    [NonSerialized]
    private CharacterTasteReactions _characterTasteReactions;
    [NonSerialized]
    private CharacterLocoMotion _characterLocoMotion;
    [NonSerialized]
    private CharacterAudio _characterAudio;
    [NonSerialized]
    private CharacterRenderer _characterRender;
    [NonSerialized]
    private Meal _meal;
    [NonSerialized]
    private List<PlatingFood> _pickedUpFoodStack;
    /// <summary>
    /// True from the moment a food piece is picked up, or a skip pick-up starts, until
    /// HidePickedUpFood runs. It blocks a second pick-up during chewing.
    /// </summary>
    private bool _isPickingUpFood;
    /// <summary>
    /// Set by the PickUpFoodStarted event. If it is still false when the guest leaves, the animator
    /// is told to skip putting the plate away.
    /// </summary>
    private bool _havePickedUpFood;
    /// <summary>
    /// Whether the meal still had food left at the last pick-up. PlatePickUpDrop moves leftovers
    /// onto the plate stack only when this is true while eating.
    /// </summary>
    private bool _foodOnPlate;
    [NonSerialized]
    private PresentationPlate _pickedUpPlate;
    [NonSerialized]
    private CharacterFoodReactions _foodReactions;

    [Header("IdleBreaker")]
    [MinMaxRange(0f, 120f)]
    public Vector2 idleBreakRange = new Vector2(20f, 40f);

    /// <summary>
    /// Seconds spent at the fridge while the player works elsewhere. It is set to -1 when the guest
    /// moves on.
    /// </summary>
    private float _waitingAtFrigeTime;
    /// <summary>
    /// Seconds chewed on the current piece. A value of -1 means no chewing is being timed, either
    /// because the reaction already played or because eating stopped.
    /// </summary>
    private float _chewedTime;
    /// <summary>
    /// Seconds left until the next idle-break animation while waiting for food. It is redrawn from
    /// idleBreakRange after each break.
    /// </summary>
    private float _idleBreakCountDown;
    /// <summary>
    /// The shadow detached from the picked-up plate. Tick moves its target to follow the plate
    /// until the plate is dropped.
    /// </summary>
    private ShadowManager.Shadow _shadow;
    /// <summary>
    /// Pending-leave flag set by LeaveRestaurant. The actual exit waits in Tick until the animator
    /// is idle, so the current animation is not cut off.
    /// </summary>
    private bool _shouldLeaveResaurant;
    /// <summary>
    /// True while the door-exit animation plays, from the end of the exit path until ExitDone.
    /// HaveExited reports true during that time.
    /// </summary>
    private bool _isExetingTroughDoor;
    
    /// <summary>
    /// Restarts the state timer at zero. The fridge arrival in EnterGreetingStopDone sets the state
    /// directly instead of calling this.
    /// </summary>
    private void SwitchToState(CharacterSate state)
    {
        _characterSate = state;
        _charachterStateTime = 0f;
    }

    /// <summary>
    /// Counts a guest as leaving as soon as the leave is requested, before it has stood up.
    /// </summary>
    public bool IsLeavingRestaurant()
    {
        return _shouldLeaveResaurant || _characterSate == CharacterSate.Exiting || _characterSate == CharacterSate.Exited;
    }
    
    public bool IsInRestaurant()
    {
        return _characterSate != CharacterSate.None && _characterSate != CharacterSate.Exited;
    }

    public bool IsAtServing()
    {
        return _characterSate == CharacterSate.WaitingForFood || _characterSate == CharacterSate.Eating;
    }

    public bool IsEating()
    {
        return _characterSate == CharacterSate.Eating;
    }

    /// <summary>
    /// Also true during the door animation, so the next guest may be sent to the seat while this
    /// one is still at the door.
    /// </summary>
    public bool HaveExited()
    {
        return _characterSate == CharacterSate.Exited || _characterSate == CharacterSate.None || _isExetingTroughDoor;
    }

    public bool IsFoodOnPlate()
    {
        if(_meal != null)
        {
            return _meal.GetFoodCount() > 0;
        }
        return false;
    }

    public override void Setup()
    {
        base.Setup();

        _pathManager = RootBehaviour<Game>.Instance.pathManager;
        _characterManager = RootBehaviour<Game>.Instance.characterManager;
        _foodManager = RootBehaviour<Game>.Instance.foodManager;
        _foodAudioController = RootBehaviour<Game>.Instance.foodAudioController;

        ServingStation serveStation = RootBehaviour<Game>.Instance.stationManager.GetStation(StationType.Serving) as ServingStation;
        
        _plateStack = serveStation.plateStack;

        _servingTool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.Serve) as ServingTool;

        _characterAnimator = character.characterAnimator;
        _characterTasteReactions = character.characterTasteReactions;
        _characterLocoMotion = character.characterLocoMotion;
        _characterAudio = character.characterAudio;
        _characterRender = character.characterRenderer;
        
    }

    public override void Tick()
    {
        base.Tick();

        StationType currentStation = StationType.None;

        // With no current station, currentStation stays None, which the fridge wait treats like
        // any station other than the fridge.
        if(RootBehaviour<Game>.Instance.stationManager.station != null)
        {
            currentStation = RootBehaviour<Game>.Instance.stationManager.station.type;
        }

        //Make sure the shadow folosw the plate.
        if (_pickedUpPlate != null && _shadow != null)
        {
            // Keeps the shadow's own height and takes only the plate's horizontal position, so the
            // shadow slides along the ground under the plate.
            float height = _shadow.transform.position.y;
            Vector3 pos = _pickedUpPlate.instanceTransform.position;
            pos.y = height;

            _shadow.SetDestroyTarget(pos);
        }

        Character charcaterLeavingForServeStation = _characterManager.GetLeavingCharacter();
        //switch to moving to station.
        if (currentStation == StationType.Serving)
        {
            // When the player is at the serving station, a guest still entering, waiting at the
            // fridge, or early on the serving path is sent straight onto the serving path. Since
            // && binds tighter than ||, the walk-time limit applies only to MovingToServing. A
            // guest placed at exactly 0.7 fails that check afterwards, so the jump happens once.
            if (_characterSate == CharacterSate.Entering || _characterSate == CharacterSate.WaitingAtFridge || 
                _characterSate == CharacterSate.MovingToServing && _characterLocoMotion.GetWalkTime() < SERVING_STATION_SKIPP_START_TIME)
            {
                // The seat counts as free when there is no leaving guest, or it has exited or is
                // at the door, or it is walking its exit path and has passed 0.3 of it.
                if (charcaterLeavingForServeStation == null || charcaterLeavingForServeStation.characterBehavior.HaveExited() ||
                    (charcaterLeavingForServeStation.characterBehavior._characterSate == CharacterSate.Exiting && 
                    charcaterLeavingForServeStation.characterLocoMotion.IsWalkning() && charcaterLeavingForServeStation.characterLocoMotion.GetWalkTime() >= LEAVING_CHARACHTER_LEAVING_WALKING_LENGHT))
                {
                    // Forces the walk animation for a guest standing still, rather than waiting
                    // for the idle-to-walk transition.
                    if(_characterAnimator.IsWalking() == false)
                    {
                        _characterAnimator.ForceWalking();
                    }
                    
                    SwitchToState(CharacterSate.MovingToServing);
                    // Starts partway along the path at 0.7, so the guest appears close to the seat
                    // instead of replaying the whole walk.
                    _characterLocoMotion.StartWalking(_pathManager.walkingToServingPath, SERVING_STATION_SKIPP_START_TIME);
                    _characterAudio.MovingToServing();

                    _characterAnimator.CloseDoorIfOpen();
                    _characterManager.servingChair.SwitchChair(character);
                }
            }
        }

        _charachterStateTime += Time.deltaTime;

        switch (_characterSate) 
        {
            case(CharacterSate.Entering):
                {
                    //walk to station when done move to wait at location.
                    if (_characterLocoMotion.IsWalkCompleted())
                    {
                        //make sure the character stops at exact positon.
                        _characterLocoMotion.SetPosition(_pathManager.fridgePosition.GetPosistion(character));

                        // When the greeting animation ends, it calls EnterGreetingStopDone, which
                        // moves the state to WaitingAtFridge.
                        _characterAnimator.EnterGreetandStop();
                    }
                    break;
                }
            case (CharacterSate.WaitingAtFridge):
                {
                    // While the player is at any other station, or none, the timer runs. With the
                    // 1 second limit, the guest leaves on the first frame the total passes 1.0.
                    if (currentStation != StationType.Fridge)
                    {
                        _waitingAtFrigeTime += Time.deltaTime;
                        if (_waitingAtFrigeTime > WAIT_AT_FRIDGE_TIME)
                        {
                            _waitingAtFrigeTime = -1f;
                            SwitchToState(CharacterSate.MovingToServing);
                            // Only the animation changes here; the walk itself begins in
                            // IdleToWalkDone once the transition finishes.
                            _characterAnimator.IdleToWalk();
                            _characterAudio.MovingToServing();
                        }
                    }
                    else
                    {
                        // Returning to the fridge restarts the wait from zero rather than pausing
                        // it.
                        _waitingAtFrigeTime = 0f;
                    }
                    break;
                }
            case (CharacterSate.MovingToServing):
                {
                    if (_characterLocoMotion.IsWalkCompleted())
                    {
                        SitDownAtStation();
                    }
                    break;
                }
            case (CharacterSate.WaitingForFood):
                {
                    _characterRender.SetChopSticksRenderer(false);

                    // Branch order matters. A pending leave wins over a newly served meal, and the
                    // idle-break timer runs only when neither applies.
                    if (_shouldLeaveResaurant && _characterAnimator.IsIdeling())
                    {
                        _shouldLeaveResaurant = false;
                        LeaveRestaurant_Internal();
                    }
                    else if (_servingTool.HaveMeal() && _shouldLeaveResaurant == false)
                    {
                        Eat(_servingTool.GetMeal());
                    }
                    else if (_characterAnimator.IsIdeling())
                    {
                        _idleBreakCountDown -= Time.deltaTime;
                        
                        
                        if(_idleBreakCountDown < 0f)
                        {
                            _characterAnimator.IdleBreaker();
                            // The next break is drawn from idleBreakRange, which is 20 to 40 by
                            // default.
                            _idleBreakCountDown = idleBreakRange.Random();
                        }
                        
                        if(_characterAnimator.IsNormalIdeling())
                        {
                            _characterAudio.PlayIdleLoop();
                        }

                    }
                    break;
                }
            case (CharacterSate.Eating):
                {
                    // Chewing is timed only while _chewedTime is non-negative. Once the reaction
                    // has played it is -1, and this branch stops counting.
                    if(_characterAnimator.IsChewing() && _chewedTime >= 0f)
                    {
                        _chewedTime += Time.deltaTime;
                        _characterAudio.PlayChewingLoop();

                        if (_shouldLeaveResaurant)
                        {
                            // A pending leave makes the guest take the next piece without waiting
                            // for a player poke.
                            SkippEatingFoodPieceWithoutPoke();
                        }
                        
                        // For example, with a chewing time of 2 at 60 frames per second, the
                        // reaction fires after roughly 120 chewing frames.
                        if (_chewedTime > _foodReactions.chewingTime)
                        {
                            DoFoodReaction();
                            _chewedTime = -1f;
                        }
                    }
                    else if(_chewedTime > 0f && _characterAnimator.IsIdeling())
                    {
                        //Mean charchter has done a poke.
                        StopEating();
                        _chewedTime = -1f;
                    }
                    else if(_characterAnimator.IsIdeling() && _shouldLeaveResaurant)
                    {
                        // Leaving while idle, with no chewing being timed, ends the meal and
                        // starts the exit in the same frame.
                        StopEating();
                        LeaveRestaurant_Internal(); 
                    }
                    break;
                }
            case (CharacterSate.Exiting):
                {
                    if(_characterLocoMotion.IsWalkCompleted())
                    {
                        // After the exit path, the guest snaps to the exit point and plays the
                        // door animation. ExitDone then moves it to Exited.
                        ExitTroughDoor();
                    }

                    break;
                }
            case (CharacterSate.Exited):
                {
                    if (_characterLocoMotion.IsWalkCompleted())
                    {
                        // The final walk along exitedPath ends by deactivating the character.
                        character.DeactivateCharacter();
                    }
                    break;
                }

        }
    }

    public void ResetCharacter()
    {
        SwitchToState(CharacterSate.None);

        _shouldLeaveResaurant = false;
        // Timers set to -1 are treated as not running until Eat, PickUpFoodFromPlate or
        // EnterGreetingStopDone set them to zero.
        _chewedTime = -1f;
        _waitingAtFrigeTime = -1f;
        _idleBreakCountDown = 0f;
        _isPickingUpFood = false;
        _havePickedUpFood = false;
        _foodOnPlate = false;
        _isExetingTroughDoor = false;
    }

    public void EnterRestaurant()
    {
        _shouldLeaveResaurant = false;
        SwitchToState(CharacterSate.Entering);
        _characterAudio.Activte();
        _characterLocoMotion.StartWalking(_pathManager.enterPath);
        _characterAudio.SetWalkLoop(true);
        _isExetingTroughDoor = false;
    }

    public void LeaveRestaurant()
    {
        //Make sure we are at the Serving station.
        if(!IsAtServing())
        {
            return;
        }

        _characterAnimator.SetSkippReaction(true);
        _characterAnimator.SetIsLeaving(true);

        // A guest that has not picked up food since being served skips the plate put-away
        // animation.
        if (!_havePickedUpFood)
        {
            _characterAnimator.SetIsSkippingPuttingAwayPlate(true);
        }
        
        // Any piece being chewed or on its way to the mouth is finished early, and its food
        // instances are destroyed.
        if (_characterAnimator.IsChewing() || _isPickingUpFood)
        {
            _characterAnimator.ChewCompleted();
            DestroyPickUpFood();
        }

        _shouldLeaveResaurant = true;
        // Deactivates the guest that left before this one, so it does not linger while this guest
        // exits.
        _characterManager.DeactivatePreviusCharacter();
    }

    public void Eat(Meal meal)
    {
        if(_shouldLeaveResaurant)
        {
            return;
        }

        // The plate counts as at the station even when the meal is empty. In that case the state
        // stays WaitingForFood.
        _characterAnimator.SetPlateAtStation(true);

        if(meal.GetFoodCount() > 0)
        {
            _meal = meal;
            SwitchToState(CharacterSate.Eating);
            _havePickedUpFood = false;
            _foodOnPlate = true;
            _chewedTime = 0f;
            _characterAnimator.SetPlateReaction(_characterTasteReactions.GetPlateReaction(meal));
            _characterAnimator.SetFoodOnPlate(true);
            _characterAnimator.SetPlateStackHeight(_plateStack.GetCurrentNormalizedHeight());
            _characterAnimator.SetSkippReaction(false);

            _characterRender.SetChopSticksRenderer(true);
        }
    }

    /// <summary>
    /// Releases the picked-up food and the meal. The first block always leaves the stack null, so
    /// the second block runs on every call. The state returns to WaitingForFood only when no leave
    /// is pending; otherwise it stays Eating, and Tick's exit branch takes over.
    /// </summary>
    public void StopEating()
    {
        if(_pickedUpFoodStack != null)
        {
            _characterAnimator.PickedUpFoodEaten(false);
            DestroyPickUpFood();
            _pickedUpFoodStack = null;
        }
        
        if(_pickedUpFoodStack == null)
        {
            _meal = null;
            _chewedTime = -1f;
            if (_shouldLeaveResaurant == false)
            {
                SwitchToState(CharacterSate.WaitingForFood);
            }
            _foodOnPlate = false;
            _characterAnimator.SetFoodOnPlate(false);
        }
        _characterAnimator.SetPlateAtStation(false);
    }

    /// <summary>
    /// A poke while chewing with food left starts the next pick-up. With the meal empty, it also
    /// tells the animator to skip the reaction. While idle, it plays an idle poke. Any other case
    /// does nothing.
    /// </summary>
    public void PokeAtServingStation()
    {
        if(_characterAnimator.IsChewing() && _meal != null && _meal.GetFoodCount() > 0 && _isPickingUpFood == false)
        {
            _characterAnimator.PokeWhileChewing();
            _isPickingUpFood = true;
        }
        else if(_characterAnimator.IsChewing() && _meal != null && _meal.GetFoodCount() == 0 && _isPickingUpFood == false)
        {
            _characterAnimator.SetSkippReaction(true);
            _characterAnimator.PokeWhileChewing();
        }
        else if(_characterAnimator.IsIdeling())
        {
            _characterAnimator.IdlePoke();
        }
    }

    public void PlateEnterOnConveyorBelt(bool isEmpty)
    {
        // Reacts to a plate arriving only while idle, so the reaction never interrupts another
        // animation.
        if(_characterAnimator.IsIdeling())
        {
            if(!isEmpty)
            {
                _characterAnimator.ReactToPlateEnter();
            }
            else
            {
                _characterAnimator.ReactToEmptyPlate();
            }
        }
    }

    public void CancelReactToPlateEneter()
    {
        if(_characterAnimator.IsReactingToPlateEnter())
        {
            _characterAnimator.CancelReactToPlateEnter();
        }
    }

    /// <summary>
    /// The same pick-up as a poke, but triggered from Tick while a leave is pending.
    /// </summary>
    void SkippEatingFoodPieceWithoutPoke()
    {
        if (_characterAnimator.IsChewing() && _meal != null && _meal.GetFoodCount() > 0 && _isPickingUpFood == false)
        {
            _characterAnimator.PickUpFoodPieceSkipp();
            _isPickingUpFood = true;
        }
    }

    /// <summary>
    /// Starts the exit: stand up, start the next guest through the character manager, and empty the
    /// plate stack. The walk out begins in StandUpDone.
    /// </summary>
    private void LeaveRestaurant_Internal()
    {
        SwitchToState(CharacterSate.Exiting);
        _characterAnimator.StandUp();
        _characterAudio.StandUp();
        _characterManager.ActivateNewCharacter(character);
        _plateStack.ClearStack();
    }

    /// <summary>
    /// Snaps to the exit point so the door animation starts from a fixed pose, and marks the door
    /// phase for HaveExited.
    /// </summary>
    private void ExitTroughDoor()
    {
        _characterLocoMotion.SetPosition(_pathManager.exitPosition.GetPosistion(character));
        _characterAnimator.ExitResturant();
        _isExetingTroughDoor = true;
    }

    private void SitDownAtStation()
    {
        SwitchToState(CharacterSate.WaitingForFood);
        _characterLocoMotion.StopWalking();
        _characterAnimator.SitDown();
        _idleBreakCountDown = idleBreakRange.Random();
    }

    private void DoFoodReaction()
    {
        _characterAnimator.ChewCompleted();
        DestroyPickUpFood();
        
        // The animator gets all three reactions. Tracking records only the normal and physical
        // reactions, with no plate reaction.
        _characterAnimator.SetFoodReaction(_foodReactions.normalReaction, _foodReactions.physicalReaction, _foodReactions.superReaction);

        Tracking.RegisterFoodReaction(_foodReactions.normalReaction, _foodReactions.physicalReaction, CharacterPlateReaction.None);
    }

    //event methods
    public void CharacterSitDownStarted()
    {
        // Snaps to the exact seat position when the sit-down animation begins.
        _characterLocoMotion.SetPosition(_pathManager.servingPosition.GetPosistion(character));
    }

    public void PickUpFoodStarted()
    {
        _havePickedUpFood = true;
    }

    /// <summary>
    /// Called when the animation takes food from the plate, and any earlier stack is destroyed
    /// first. If a food stack is available, chewing is set up for it. If not, the meal is cleared
    /// and LeaveRestaurant is called, which acts only while at serving.
    /// </summary>
    public void PickUpFoodFromPlate()
    {
        if(_pickedUpFoodStack != null)
        {
            DestroyPickUpFood();
        }

        _isPickingUpFood = true;

        if(_meal != null)
        {
            _pickedUpFoodStack = _characterTasteReactions.GetFoodStack(_meal);
            if(_pickedUpFoodStack != null && _pickedUpFoodStack.Count > 0)
            {
                _foodReactions = _characterTasteReactions.GetFoodReactions(_pickedUpFoodStack);
                _characterAnimator.PickUpFoodFromPlate(_pickedUpFoodStack);
                _characterAnimator.SetChewingMultiplier(_foodReactions.chewingMultiplier);
                _chewedTime = 0f;

                // Checked after taking the stack, so the animator learns whether anything remains.
                _foodOnPlate = _meal.GetFoodCount() > 0;
                _characterAnimator.SetFoodOnPlate(_foodOnPlate);
            }
            else
            {
                _foodOnPlate = false;
                _chewedTime = -1f;
                _isPickingUpFood = false;
                _characterAnimator.SetFoodOnPlate(_foodOnPlate);

                if (_meal != null)
                {
                    _meal.ClearMeal();
                }

                LeaveRestaurant();
                
            }
        }
    }

    /// <summary>
    /// Spawns an eating effect at the mouth for each picked-up piece, without removing any of them.
    /// </summary>
    public void SpawnFoodParticles()
    {
        if (_pickedUpFoodStack != null)
        {
            for (int i = 0; i < _pickedUpFoodStack.Count; i++)
            {
                PlatingFood food = _pickedUpFoodStack[i];

                _foodManager.SpawnFoodParticlesAt(food.foodInstance, _characterAnimator.mouthPivot.position, 
                    _characterAnimator.mouthPivot.rotation, EffectType.CharacterEatingFood);
            }
        }
    }

    /// <summary>
    /// Moves the pieces into the belly, hides them, spawns particles at the mouth, and ends the
    /// pick-up so another one can start.
    /// </summary>
    public void HidePickedUpFood(bool spawnFoodParticles)
    {
        if (_pickedUpFoodStack != null)
        {
            character.characterTasteReactions.AddToBelly(_pickedUpFoodStack);

            for (int i = 0; i < _pickedUpFoodStack.Count; i++)
            {
                PlatingFood food = _pickedUpFoodStack[i];
                food.gameObject.SetActive(false);

                _foodManager.SpawnFoodParticlesAt(food.foodInstance, _characterAnimator.mouthPivot.position,
                    _characterAnimator.mouthPivot.rotation, EffectType.CharacterEatingFood);

                
            }
        }

        _isPickingUpFood = false;
    }

    /// <summary>
    /// Does nothing when no stack is held. Afterwards the stack is null, which other methods read
    /// as no food in hand.
    /// </summary>
    public void DestroyPickUpFood()
    {
        if(_pickedUpFoodStack != null)
        {
            for(int i = 0; i < _pickedUpFoodStack.Count; i++)
            {
                PlatingFood food = _pickedUpFoodStack[i];
                _foodManager.DestroyFoodInstance(food.foodInstance);
            }

            _pickedUpFoodStack.Clear();
            _pickedUpFoodStack = null;
        }
    }

    public void PutChopstickDownDone()
    {
    }

    public void IdleToWalkDone()
    {
        if(_characterSate == CharacterSate.MovingToServing)
        {
            // The walk starts at the beginning of the path. Tick's serving-station jump can still
            // move it to 0.7 while the walk time is below that.
            _characterLocoMotion.StartWalking(RootBehaviour<Game>.Instance.pathManager.walkingToServingPath);
            _characterManager.servingChair.SwitchChair(character);
        }
    }

    public void GreetingStopDone()
    {
    }

    public void EnterGreetingStopDone()
    {
        if(_characterSate == CharacterSate.Entering)
        {
            _characterSate = CharacterSate.WaitingAtFridge;
            // Starts the fridge timer from zero, so the one-second wait is measured from the end
            // of the greeting.
            _waitingAtFrigeTime = 0f;
        }
    }

    public void SitDownDone()
    {
        if(_characterSate == CharacterSate.MovingToServing)
        {
             _characterAudio.SitDownCompleted();
        }
    }

    public void StandUpDone()
    {
        if(_characterSate == CharacterSate.Exiting)
        {
            _characterLocoMotion.StartWalking(_pathManager.exitPath);
            _characterManager.servingChair.RemoveFromChair(character);
            _characterAudio.StandUpCompleted();
        }
    }

    public void ExitDone()
    {
        SwitchToState(CharacterSate.Exited);
        _characterLocoMotion.StartWalking(_pathManager.exitedPath);
        _characterAudio.ExetingComplete();
        // Clearing the door flag still leaves HaveExited true, because the state is now Exited.
        _isExetingTroughDoor = false;
    }

    /// <summary>
    /// Called by CharacterPutPlateOnPile at the grab time. It takes the meal's plate only if no
    /// plate is already held.
    /// </summary>
    public void PlatePickUpGrab()
    {
        if(_pickedUpPlate == null && _meal != null)
        {
            _pickedUpPlate = _meal.GetPresentationPlate(false);
            _shadow = _pickedUpPlate.RemoveShadow(10f, 0.1f);
            _characterAnimator.GrabPlate(_pickedUpPlate);
        }
    }

    /// <summary>
    /// Called at the drop time. While eating with food on the plate, all remaining food stacks go
    /// onto the plate stack with the plate; otherwise the plate goes on empty. The guest then stops
    /// eating, and leaves if full or if a leave is pending.
    /// </summary>
    public void PlatePickUpDrop()
    {
        if(_pickedUpPlate != null)
        {
            _characterAnimator.DropPlate();
            
            List<Meal.FoodStack> foodStack = new List<Meal.FoodStack>();

            if (_characterSate == CharacterSate.Eating && _foodOnPlate == true)
            {
                // The loop ends only when the meal's count reaches zero, so it depends on each
                // GetFoodStack call removing food.
                while (_meal.GetFoodCount() > 0)
                {
                    foodStack.Add(_meal.GetFoodStack(false));
                }
            }

            _plateStack.AddPlateToStack(_pickedUpPlate, foodStack);

            _pickedUpPlate = null;
            _shadow = null;
            _havePickedUpFood = false;

            StopEating();
            if(_characterTasteReactions.IsBelyFull() || _shouldLeaveResaurant)
            {
                LeaveRestaurant_Internal();
            }
        }
    }
}
