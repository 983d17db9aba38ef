/*
 * Receives animation events that Unity calls by method name from clips on this object's Animator,
 * and passes each one on to the parent Character. Each handler forwards to either
 * characterAnimator, for visual effects such as smoke, sweat, door and chopstick motion, or
 * characterBehavior, for gameplay steps such as sitting, eating and exiting. The Character
 * reference is looked up once in Awake, so this component must sit on the Character's object or on
 * one of its children.
 */
using UnityEngine;

public class CharacterAnimationEvents : MonoBehaviour
{
    Character _character;

    void Awake()
    {
        // GetComponentInParent searches this object and then its ancestors. If no Character is
        // found, _character stays null and every handler below fails with a null reference when
        // its event fires.
        _character = GetComponentInParent<Character>();
    }

    public void PhysicalReactionSmokeStart()
    {
        _character.characterAnimator.StartEarSmoke();
    }

    public void PhysicalReactionSweatStart()
    {
        _character.characterAnimator.StartSweating();
    }

    public void PickUpFoodStarted()
    {
        _character.characterBehavior.PickUpFoodStarted();
    }

    public void PickUpFoodFromPlate()
    {
        _character.characterBehavior.PickUpFoodFromPlate();
    }

    public void RattleChopstickHolder()
    {
        _character.characterAnimator.RattleChopstickHolder();
    }

    public void PutChopstickDownDone()
    {
        _character.characterBehavior.PutChopstickDownDone();
    }

    public void IdleToWalkDone()
    {
        _character.characterBehavior.IdleToWalkDone();
    }

    public void GreetingStopDone()
    {
        _character.characterBehavior.GreetingStopDone();
    }

    public void EnterGreetingStopDone()
    {
        _character.characterBehavior.EnterGreetingStopDone();
    }

    public void SitDownDone()
    {
        _character.characterBehavior.SitDownDone();
    }

    public void StandUpDone()
    {
        _character.characterBehavior.StandUpDone();
    }

    public void ExitDone()
    {
        _character.characterBehavior.ExitDone();
    }

    public void OpenDoor()
    {
        _character.characterAnimator.OpenDoor();
    }

    public void CloseDoor()
    {
        _character.characterAnimator.CloseDoor();
    }

    /// <summary>
    /// A Chewing event spawns food particles through the behavior, not the animator.
    /// </summary>
    public void Chewing()
    {
        _character.characterBehavior.SpawnFoodParticles();
    }

    public void CharacterSitDown()
    {
        _character.characterBehavior.CharacterSitDownStarted();
    }

    public void PickingUpChopsticksFromPocket()
    {
        _character.characterAnimator.PickingUpChopsticksFromPocket();
    }

    public void PutingDownChopstickInPocket()
    {
        _character.characterAnimator.PutingDownChopstickInPocket();
    }

    /// <summary>
    /// When no direction is given, the flash uses back.
    /// </summary>
    public void CameraFlash( CharacterCFlashDirection flashDirection = CharacterCFlashDirection.back )
    {
        _character.characterAnimator.CameraFlash( flashDirection );
    }
}
