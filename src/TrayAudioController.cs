/*
 * Plays the tray's sounds: opening and closing, a scrolling loop, condiment lift, put-back and
 * shake, the magic button, and the trash can. Trashed food is batched: ThrowFoodIntoTrashCan adds
 * to a count and a size sum, and Update checks about every 0.1 s, playing one whoosh sized by the
 * sum plus the next musical effect. Entering trash-can mode ducks the music to 0.08, while leaving
 * it or closing the tray sets it back to Game.RestaurantMusicVolume. Start reads
 * AudioHub.restaurant, so SetRefs must run first.
 */
using UnityEngine;

public class TrayAudioController : AudioController {

    AudioHubRestaurant.Tray _audio;

    SASource _trayScrollingSource;
    float _trayScrollSmoothVolume;
    float _trayScrollSmoothPitch;

    SASource _trashCanModeLoop;

    /// <summary>
    /// This is the countdown to the next batch check. It starts at 0, so the first Update already
    /// checks.
    /// </summary>
    float _currentIntervalT;
    float _throwFoodMinInterval = 0.1f;
    int _thrownFoodWithinInterval;
    float _thrownFoodCombinedMagnitudeWithinInterval;

    Camera _trayCamera;
    int _trashCanOpenID = -1;
    int _trashCanCloseID = -1;

    /// <summary>
    /// Starting at -1 makes the first trashing play index 0.
    /// </summary>
    int _trashMusicalityIndex = -1;

    private void Start() {

        _audio = AudioHub.restaurant.tray;
        _trayCamera = RootBehaviour<Game>.Instance.cameraManager.trayCamera;
    }

    private void Update() {

        if (_currentIntervalT > 0) {
            _currentIntervalT -= Time.deltaTime;
        } else {

            if (_thrownFoodWithinInterval > 0) {

                SAEffect whooshSize = null;
                // The thresholds apply to the summed size. For example, two foods of 0.3 each sum
                // to 0.6, which falls between 0.4 and 0.7, so the medium whoosh plays.
                if (_thrownFoodCombinedMagnitudeWithinInterval > 0.7f) {
                    whooshSize = _audio.TrashingFood_large_effect;
                } else if (_thrownFoodCombinedMagnitudeWithinInterval > 0.4f) {
                    whooshSize = _audio.TrashingFood_medium_effect;
                } else {
                    whooshSize = _audio.TrashingFood_small_effect;
                }
                AudioManager.PlayEffect(whooshSize, -0.3f);

                // The index cycles in order and wraps; with four effects it goes 0, 1, 2, 3, 0. An
                // empty array would make the modulo divide by zero.
                _trashMusicalityIndex = (_trashMusicalityIndex + 1) % _audio.TrashingMusicality_effects.Length;
                AudioManager.PlayEffect(_audio.TrashingMusicality_effects[_trashMusicalityIndex], -0.4f);

                _thrownFoodWithinInterval = 0;
                _thrownFoodCombinedMagnitudeWithinInterval = 0;
            }

            // The countdown restarts whether or not anything was thrown, so foods thrown within
            // one 0.1 s window share a single whoosh.
            _currentIntervalT = _throwFoodMinInterval;
        }
    }

    public void OpenTray() {
        AudioManager.PlayEffect(_audio.TrayOpen_effect);
    }

    public void CloseTray() {
        AudioManager.PlayEffect(_audio.TrayClose_effect);

        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(Game.RestaurantMusicVolume, 10);
    }

    public void SwitchBetweenFoodCondiments() {
        AudioManager.PlayEffect(_audio.SwitchBetweenFoodCondiments_effect);
    }

    public void TrayScrollStart(STTouch touch) {
        AudioManager.PlayEffect(_audio.TrayTouchStartScroll_effect, touch);
    }

    public void TrayScrollUpdate(float draggingSpeed) {

        float dragSpeed = Mathf.Abs(draggingSpeed);
        // Below a speed of 0.02 the loop is not refreshed, and the smoothed volume and pitch keep
        // their last values.
        if (dragSpeed > 0.02f) {

            // A speed of 5 or more gives full volume. Pitch spans 0.95..1.05; for example, speed
            // 2.5 gives volume 0.5 and pitch 1.0.
            float vol = Mathf.Clamp01(dragSpeed / 5f);
            float pitch = 0.95f + vol * 0.1f;

            // Easing at rate 8 per second smooths out frame-to-frame jumps in drag speed.
            _trayScrollSmoothVolume = Mathf.Lerp(_trayScrollSmoothVolume, vol, 8f * Time.deltaTime);
            _trayScrollSmoothPitch = Mathf.Lerp(_trayScrollSmoothPitch, pitch, 8f * Time.deltaTime);

            _trayScrollingSource = AudioManager.PlayLoop(_audio.TrayScrollingLoop_loop, _trayScrollingSource, 0f, _trayScrollSmoothVolume, _trayScrollSmoothPitch);
        }

    }

    public void TrayIndication(Vector3 position) {
        AudioManager.PlayEffect(_audio.TraySpotIndication_effect, position, _trayCamera);
    }

    public void OpenTrashCan() {

        // Stopping the previous open sound keeps fast open-close toggles from piling up copies;
        // CloseTrashCan does the same for its own sound.
        if (_trashCanOpenID > -1) {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_trashCanOpenID);
        }
        _trashCanOpenID = AudioManager.PlayEffect(_audio.TrashCanOpen_effect, -0.3f).PlayID;
    }

    public void CloseTrashCan() {

        if (_trashCanCloseID > -1) {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_trashCanCloseID);
        }
        _trashCanCloseID = AudioManager.PlayEffect(_audio.TrashCanClose_effect, -0.3f).PlayID;
    }

    public void TrashCanModeOn() {
        AudioManager.PlayEffect(_audio.TrashCanMode_on_effect, -0.3f);

        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(0.08f, 10);
    }

    public void TrashCanModeLoop() {
        // Like the other loops, this one must be called every frame to keep it going.
        _trashCanModeLoop = AudioManager.PlayLoop(_audio.TrashCanModeLoop, _trashCanModeLoop, -0.3f);
    }

    public void TrashCanModeOff() {
        AudioManager.PlayEffect(_audio.TrashCanMode_off_effect, -0.3f);
        
        SingleBehaviour<MusicPlayer>.Instance.SetMasterVolume(Game.RestaurantMusicVolume, 10);
    }

    /// <summary>
    /// Sum the magnitudes of all foods thrown within interval.
    /// </summary>
    /// <param name="foodInstance"></param>
    public void ThrowFoodIntoTrashCan(FoodInstance foodInstance) {

        FoodBehaviourSettings foodBehaviourSettings = foodInstance.blueprint.foodBehaviourSettings;

        // The size is the diagonal length of the food's combined local bounds, so larger pieces
        // push the batch toward the large whoosh.
        float magnitude = foodInstance.GetCombinedLocalBounds().size.magnitude;
        _thrownFoodCombinedMagnitudeWithinInterval += magnitude;
        _thrownFoodWithinInterval++;
    }
    
    public void MagicButtonAppear() {

        AudioManager.PlayEffect(_audio.magicTrayButtonAppear);
    }

    public void MagicButtonDisappear() {

        AudioManager.PlayEffect(_audio.magicTrayButtonDisappear);
    }

    public void MagicButtonClick(STTouch touch) {

        AudioManager.PlayEffect(_audio.magicTrayButtonClick, touch);
    }

    public void LiftCondiment(Condiment.CondimentType condimentType, STTouch touch) {

        SAEffect effect = null;
        // Salt and pepper share one lift sound. A type not listed here leaves effect null, and
        // that null is still passed to PlayEffect.
        switch (condimentType) {
            case Condiment.CondimentType.Salt:
                effect = _audio.LiftCondimentSaltPepper_effect;
                break;
            case Condiment.CondimentType.Pepper:
                effect = _audio.LiftCondimentSaltPepper_effect;
                break;
            case Condiment.CondimentType.Wasabi:
                effect = _audio.LiftCondimentWasabi_effect;
                break;
            case Condiment.CondimentType.Ketchup:
                effect = _audio.LiftCondimentKetchup_effect;
                break;
            case Condiment.CondimentType.Lemon:
                effect = _audio.LiftCondimentLemonJuice_effect;
                break;
            case Condiment.CondimentType.SoySauce:
                effect = _audio.LiftCondimentSoy_effect;
                break;
            default:
                break;
        }
        AudioManager.PlayEffect(effect, touch);
    }

    public void PutBackCondiment(Condiment.CondimentType condimentType, STTouch touch) {

        SAEffect effect = null;
        // The put-back sounds follow the same grouping as lifting, with salt and pepper sharing
        // one effect.
        switch (condimentType) {
            case Condiment.CondimentType.Salt:
                effect = _audio.PutBackCondimentSaltPepper_effect;
                break;
            case Condiment.CondimentType.Pepper:
                effect = _audio.PutBackCondimentSaltPepper_effect;
                break;
            case Condiment.CondimentType.Wasabi:
                effect = _audio.PutBackCondimentWasabi_effect;
                break;
            case Condiment.CondimentType.Ketchup:
                effect = _audio.PutBackCondimentKetchup_effect;
                break;
            case Condiment.CondimentType.Lemon:
                effect = _audio.PutBackCondimentLemonJuice_effect;
                break;
            case Condiment.CondimentType.SoySauce:
                effect = _audio.PutBackCondimentSoy_effect;
                break;
            default:
                break;
        }
        AudioManager.PlayEffect(effect, touch);
    }

    public void ShakeCondiment(Condiment.CondimentType condimentType, STTouch touch) {

        SAEffect effect = null;
        // Unlike lifting and putting back, shaking gives salt and pepper separate sounds.
        switch (condimentType) {
            case Condiment.CondimentType.Salt:
                effect = _audio.ShakeSalt_effect;
                break;
            case Condiment.CondimentType.Pepper:
                effect = _audio.ShakePepper_effect;
                break;
            case Condiment.CondimentType.Wasabi:
                effect = _audio.ShakeWasabi_effect;
                break;
            case Condiment.CondimentType.Ketchup:
                effect = _audio.ShakeKetchup_effect;
                break;
            case Condiment.CondimentType.Lemon:
                effect = _audio.ShakeLemonJuice_effect;
                break;
            case Condiment.CondimentType.SoySauce:
                effect = _audio.ShakeSoy_effect;
                break;
            default:
                break;
        }
        AudioManager.PlayEffect(effect, touch);
    }
}
