/*
 * Plays food sounds for collisions, cuts, grabs, throws and returns to the fridge. Each call reads
 * the food's behaviour settings and the diagonal of its combined local bounds, which sets volume
 * and pitch, and takes stereo pan from where the food appears on screen. Setup must run before any
 * method that pans through GetPan, because Setup fetches the camera manager; UnSetup clears only
 * the main camera used by the fridge sound. All collisions share one timestamp, so a collision
 * that comes within minCollisionInterval of the last played one is dropped, whichever food made
 * it.
 */
using System;
using UnityEngine;

public class FoodAudioController : AudioController
{
    /// <summary>
    /// Time of the last played collision; it starts at construction time, so collisions whose
    /// currentTime falls in the first interval after creation are skipped.
    /// </summary>
    private DateTime collisionTime = DateTime.Now;
    private double timeSpan;
    private CameraManager _cameraManager;
    private Camera _mainCamera;
    /// <summary>
    /// Minimum collision interval in milliseconds
    /// </summary>
    [Tooltip("Minimum collision interval in milliseconds")]
    public float minCollisionInterval = 500.0f;
    public float cuttingVolumeModifier = 1.3f;
    /// <summary>
    /// Cycles 0, 1, 2 to step the pitch of the thrown sound.
    /// </summary>
    private int _thrownIndex;

    public override void Setup()
    {
        base.Setup();
        _cameraManager = Game.Instance.cameraManager;
        _mainCamera = _cameraManager.mainCamera;
    }

    public override void UnSetup()
    {
        base.UnSetup();
        _mainCamera = null;
    }

    public void PlayCollisionEffect(FoodInstance foodInstance, DateTime currentTime, float relativeVelocity, float delay = 0.0f)
    {
        FoodBehaviourSettings _properties = foodInstance.blueprint.foodBehaviourSettings;
        // Size here is the length of the bounds' diagonal, and it scales volume and pitch below.
        float _size = foodInstance.GetCombinedLocalBounds().size.magnitude;
        timeSpan = (currentTime - collisionTime).TotalMilliseconds;
        float _pan = GetPan(foodInstance);

        // A hit must come after the interval and be faster than 0.05; ignored hits leave the
        // timestamp unchanged.
        if (timeSpan > minCollisionInterval && relativeVelocity > 0.05f)
        {
            if (_properties.foodConsistency == FoodConsistency.Rough || _properties.foodConsistency == FoodConsistency.Hard)
            {
                // Small rough or hard foods use the shared small-collision sound at their base
                // pitch. Example: volume 1, size 0.5 and velocity 2 give volume 1.0 and pitch
                // raised by 0.5.
                if (_size > 0.3f)
                {
                    AudioManager.PlayEffectDelayed(_properties.collisionEffect, _pan, _properties.volume * _size * relativeVelocity, _properties.pitch + (1.0f - _size), delay);
                }
                else
                {
                    AudioManager.PlayEffectDelayed(AudioHub.foodHub.foodCollideEffects.NormalSmall, _pan, _properties.volume * _size * relativeVelocity, _properties.pitch, delay);
                }
            }
            else
            {
                AudioManager.PlayEffectDelayed(_properties.collisionEffect, _pan, _properties.volume * _size * relativeVelocity, _properties.pitch + (1.0f - _size), delay);
            }

            // The timestamp is reset from the system clock, not from currentTime.
            collisionTime = DateTime.Now;
            timeSpan = 0.0f;
        }
    }

    public void PlayCutEffects(FoodInstance foodInstance)
    {
        FoodBehaviourSettings _properties = foodInstance.blueprint.foodBehaviourSettings;

        float _size = foodInstance.GetCombinedLocalBounds().size.magnitude;
        
        // Example: volume 1 and size 0.65 give 0.5; the result is held between 0.4 and 1.
        float volume = Mathf.Clamp(_properties.volume * _size / cuttingVolumeModifier, 0.4f, 1.0f);
        float pan = GetPan(foodInstance);
        // Foods smaller than 1 raise the pitch and larger ones lower it.
        float pitch = _properties.pitch + (1.0f - _size);

        // Layered foods use the layered cut sound whatever their consistency.
        if (foodInstance.blueprint.isLayered == false)
        {
            if (_properties.foodConsistency == FoodConsistency.Squishy ||
                _properties.foodConsistency == FoodConsistency.SuperSquishy ||
                _properties.foodConsistency == FoodConsistency.Soft)
            {
                AudioManager.PlayEffect(AudioHub.foodHub.foodActionsEffects.cutSquishy, pan, volume, pitch);
            }
            else
            {
                AudioManager.PlayEffect(AudioHub.foodHub.foodActionsEffects.cutDry, pan, volume, pitch);
            }
        }
        else
        {
            AudioManager.PlayEffect(AudioHub.foodHub.foodActionsEffects.cutLayered, pan, volume, pitch);
        }
    }

    public void PlayFoodGrab(FoodInstance foodInstance)
    {
        if (foodInstance == null)
        {
            return;
        }
        FoodBehaviourSettings _properties = foodInstance.blueprint.foodBehaviourSettings;
        float _size = foodInstance.GetCombinedLocalBounds().size.magnitude;
        float volume = Mathf.Clamp(_properties.volume * _size, 0.3f, 1.0f);
        float pitch = _properties.pitch + (1.0f - _size);
        float pan = GetPan(foodInstance);
        AudioManager.PlayEffect(AudioHub.foodHub.foodActionsEffects.foodPickedUp, pan, volume, pitch);
    }

    public void PlayFoodPutBackInFridge(FoodInstance foodInstance, Vector3 position)
    {
        FoodBehaviourSettings _properties = foodInstance.blueprint.foodBehaviourSettings;
        float _size = foodInstance.GetCombinedLocalBounds().size.magnitude;
        float volume = Mathf.Clamp(_properties.volume * _size, 0.3f, 1.0f);
        // Pans by the given position through the main camera, not by the food's transform.
        float pan = AudioManager.GetPan(position, _mainCamera);
        SAEffect effect = null;
        // Size picks the sound: above 0.7 large, above 0.4 medium, otherwise small.
        if (_size > 0.7f)
        {
            effect = AudioHub.foodHub.foodActionsEffects.foodPutBackLarge;
        }
        else if (_size > 0.4)
        {
            effect = AudioHub.foodHub.foodActionsEffects.foodPutBackMedium;
        }
        else
        {
            effect = AudioHub.foodHub.foodActionsEffects.foodPutBackSmall;
        }
        // The fridge sound plays at default pitch.
        AudioManager.PlayEffect(effect, pan, volume);
    }

    public void PlayFoodThrown(FoodInstance foodInstance)
    {
        FoodBehaviourSettings _properties = foodInstance.blueprint.foodBehaviourSettings;
        float _size = foodInstance.GetCombinedLocalBounds().size.magnitude;
        float volume = Mathf.Clamp(_properties.volume * _size, 0.3f, 1.0f);
        // Successive throws play at pitch 1.0, 1.1 and 1.2, then the cycle repeats.
        float pitch = 1.0f + _thrownIndex * 0.1f;
        float pan = GetPan(foodInstance);
        AudioManager.PlayEffect(AudioHub.foodHub.foodActionsEffects.foodThrown, pan, volume, pitch);
        _thrownIndex = (_thrownIndex + 1) % 3;
    }

    private float GetPan(FoodInstance foodInstance)
    {
        Transform _foodTransform = foodInstance.transform;
        if (_foodTransform != null)
        {
            // Uses the camera that renders the food's layer, so the pan follows where the food
            // shows on that camera's screen.
            Camera _camera = _cameraManager.GetCamera(foodInstance.transform.gameObject.layer);
            Vector3 _pos = _camera.WorldToScreenPoint(_foodTransform.position);
            return AudioManager.GetPan(_pos.x);
        }
        // Centre pan when there is no transform.
        return 0.0f;
    }
}
