/*
 * Turns parameterless public calls into sound requests on the owning Character's CharacterAudio,
 * so a caller only has to name an event. Each method forwards to one Play method or flag setter.
 * Paired methods start the voice effect first and then the matching FX, and because those run on
 * separate channels both can be heard together. No state is kept besides the Character found at
 * Awake.
 */
using UnityEngine;
using UnityEngine.Audio;

public class CharacterAudioAnimationEvents : MonoBehaviour
{
    /// <summary>
    /// Looked up once and reused by every event method; each method uses it without a null check.
    /// </summary>
    Character _character;

    
    void Awake()
    {
        // GetComponentInParent searches this GameObject first and then its ancestors.
        _character = GetComponentInParent<Character>();
    }

    /// <summary>
    /// These only set the walk flag; the walking loop itself is started from CharacterAudio.Tick on
    /// later frames.
    /// </summary>
    public void WalkStart()
    {
        _character.characterAudio.SetWalkLoop(true);
    }
    public void WalkStop()
    {
        _character.characterAudio.SetWalkLoop(false);
    }

    public void IdleBreaker()
    {
        _character.characterAudio.PlayIdleBreaker();
    }

    public void IdleBreakerSecondary()
    {
        _character.characterAudio.PlayIdleBreakerSecondary();
    }

    public void CharacterEnter()
    {
        _character.characterAudio.PlayGreeting();
    }

    public void CharacterExit()
    {
        _character.characterAudio.PlayGoodbye();
    }

    public void CharacterSitDown()
    {
        _character.characterAudio.PlaySitDown();
    }

    public void CharacterSitDownFX()
    {
        _character.characterAudio.PlaySitDownFX();
    }

    public void CharacterLeaving()
    {
        // Voice first, then FX; since the two channels fade independently, neither call cuts off
        // the other.
        _character.characterAudio.PlayLeaving();
        _character.characterAudio.PlayLeavingFX();
    }

   

    public void PlateEnter()
    {
        _character.characterAudio.PlayPlateEnter();
        _character.characterAudio.PlayPlateEnterFX();
    }

    public void PlateEmpty()
    {
        _character.characterAudio.PlayPlateEnterEmpty();
        _character.characterAudio.PlayPlateEnterEmptyFX();
    }

    public void PlateHappy()
    {
        _character.characterAudio.PlayPlateEnterHappy();
        _character.characterAudio.PlayPlateEnterHappyFX();
    }

    public void PlateUnsure()
    {
        _character.characterAudio.PlayPlateEnterUnsure();
        _character.characterAudio.PlayPlateEnterUnsureFX();

    }

    public void PlateIndiffrent()
    {
        _character.characterAudio.PlayPlateEnterIndifrent();
        _character.characterAudio.PlayPlateEnterIndifrentFX();
    }

    public void FoodLove()
    {
        _character.characterAudio.PlayLoveRetion();
        _character.characterAudio.PlayLoveRetionFX();
    }
    public void FoodLike()
    {
        _character.characterAudio.PlayLikeReaction();
        _character.characterAudio.PlayLikeReactionFX();
    }
    public void FoodLikeSecondary()
    {
        _character.characterAudio.PlayLikeReactionSecondary();
        _character.characterAudio.PlayLikeReactionSecondaryFX();
    }
    public void FoodDislike()
    {
        _character.characterAudio.PlayDislikeReaction();
        _character.characterAudio.PlayDislikeReactionFX();
    }
    public void FoodDislikeSecondary()
    {
        _character.characterAudio.PlayDislikeReactionSecondary();
        _character.characterAudio.PlayDislikeReactionSecondaryFX();
    }
    public void FoodHate()
    {
        _character.characterAudio.PlayHateReaction();
        _character.characterAudio.PlayHateReactionFX();
    }
    public void FoodSpicy()
    {
        _character.characterAudio.PlaySpicyReaction();
        _character.characterAudio.PlaySpicyReactionFX();
    }

    public void PickUpFoodStarted()
    {
        _character.characterAudio.PlayPickUpFood();
        _character.characterAudio.PlayPickUpFoodFX();
    }

    public void PutChopsticksDown()
    {
        _character.characterAudio.PlayPutChopsticksDown();
        _character.characterAudio.PlayPutChopsticksDownFX();
    }

    /// <summary>
    /// Only a voice effect, so it fades whatever voice line is still playing but leaves any FX
    /// sounding.
    /// </summary>
    public void Swollow()
    {
        _character.characterAudio.PlaySwallow();
    }

  

    public void HandOnTable()
    {
        _character.characterAudio.PlayHandOnTable();
    }
    
    public void FingerOnTable()
    {
        _character.characterAudio.PlayFingerOnTable();
    }

    public void MuffledHandClap()
    {
        _character.characterAudio.PlayMuffledHandClap();
    }

    public void HandClapSmall()
    {
        _character.characterAudio.PlayHandClapSmall();
    }

    /// <summary>
    /// Goes through PlayPhonePhotoFX, so it is silent whenever the character's current volume is
    /// 0.4 or lower.
    /// </summary>
    public void CameraSound()
    {
        _character.characterAudio.PlayPhonePhotoFX();
    }
}
