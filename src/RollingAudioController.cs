/*
 * Plays the rolling station's sounds: the roll gesture, the rice machine button and splash, and
 * the sheet dispenser. Continuous gestures feed a looping source on each call. One-shot sounds
 * that may overlap keep their play IDs, so the previous one can be stopped before a new one plays.
 * Bread and tofu sheets use their own grab, pull and drop sounds.
 */
using UnityEngine;

public class RollingAudioController : AudioController
{
    private AudioHubRestaurant.Rolling _audio;
    private SASource _rollingLoopSource;
    /// <summary>
    /// Smoothed roll volume and pitch; both start at 0 and rise while rolling goes on.
    /// </summary>
    private float _rollSmoothVolume;
    private float _rollSmoothPitch;
    private SASource _riceButtonUpdateSource;
    private SASource _PutSheetLoopSource;
    /// <summary>
    /// Play IDs; -1 means nothing has played yet.
    /// </summary>
    private int _putRicePressID = -1;
    private int _putRiceReleaseID = -1;
    private int _riceSplashID = -1;

    private void Start()
    {
        _audio = AudioHub.restaurant.rolling;
    }

    public void RollingTouchStart(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.StartRollingTouch_effect, touch);
    }

    public void RollingTouchUpdate(float magnitude)
    {
        float _magnitude = UnityEngine.Mathf.Abs(magnitude);
        // Movements below 0.02 leave the loop untouched.
        if (_magnitude > 0.02f)
        {
            float _inTarget = UnityEngine.Mathf.Clamp01(_magnitude);
            // The pitch target runs from 0.95 to 1.05. Example: magnitude 0.5 gives targets of 0.5
            // volume and 1.0 pitch.
            float _outTarget = 0.95f + _inTarget*0.1f;
            // Each call covers 8 × deltaTime of the gap.
            _rollSmoothVolume = UnityEngine.Mathf.Lerp(_rollSmoothVolume, _inTarget, 8 * Time.deltaTime);
            _rollSmoothPitch = UnityEngine.Mathf.Lerp(_rollSmoothPitch, _outTarget, 8 * Time.deltaTime);
            _rollingLoopSource = AudioManager.PlayLoop(_audio.RollingLoop_loop, _rollingLoopSource, 0.0f, _rollSmoothVolume, _rollSmoothPitch);
        }
    }

    public void RollingTouchEnd(STTouch touch)
    {
        AudioManager.PlayEffect(_audio.EndRollingTouch_effect, touch);
    }

    public void Unroll()
    {
        AudioManager.PlayEffect(_audio.Unroll_effect);
    }
    
    public void RollingFinished()
    {
        AudioManager.PlayEffect(_audio.EndRollingFinished_effect);
    }

    public void RiceButtonTouch(STTouch touch)
    {
        // Stops both the press and release sounds so only the new one is heard.
        StopButtonSounds();
        _putRicePressID = AudioManager.PlayEffect(_audio.PutRicePress_effect, touch).PlayID;
    }

    public void RiceButtonUpdate()
    {
        _riceButtonUpdateSource = AudioManager.PlayLoop(_audio.PutRiceMachineLoop_loop, _riceButtonUpdateSource);
    }

    public void RiceButtonTouchEnd(STTouch touch)
    {
        StopButtonSounds();
        _putRiceReleaseID = AudioManager.PlayEffect(_audio.PutRiceRelease_effect, touch).PlayID;
    }

    public void RiceSplash()
    {
        if (_riceSplashID > -1)
        {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_riceSplashID);
        }
        _riceSplashID = AudioManager.PlayEffect(_audio.PutRiceSplash_effect).PlayID;
    }

    void StopButtonSounds()
    {
        if (_putRicePressID > -1)
        {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_putRicePressID);
        }
        if (_putRiceReleaseID > -1)
        {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_putRiceReleaseID);
        }
    }
    
    public void SheetDispenserTouchStart(STTouch touch, FoodType foodType)
    {
        // Bread and tofu sheets get the bread variant.
        SAEffect _effect = foodType == FoodType.BREAD_SHEET || foodType == FoodType.TOFU_SHEETS ? _audio.PutSheetBreadGrab_effect : _audio.PutSheetGrab_effect;
        AudioManager.PlayEffect(_effect, touch);
    }

    public void SheetDispenserTouchUpdate(STTouch touch, float pull, FoodType foodType)
    {
        // Pull 0 gives pitch 0.9 and pull 1 gives 1.4.
        float _pitch = 0.9f + pull * 0.5f;
        SALoop _loop = foodType == FoodType.BREAD_SHEET || foodType == FoodType.TOFU_SHEETS ? _audio.PutSheetBreadLoop : _audio.PutSheetLoop_loop;
        _PutSheetLoopSource = AudioManager.PlayLoop(_loop, _PutSheetLoopSource, touch, 1.0f, _pitch);
    }

    public void SheetDispenserAddToWorkArea(FoodType foodType)
    {
        SAEffect _effect = foodType == FoodType.BREAD_SHEET || foodType == FoodType.TOFU_SHEETS ? _audio.PutSheetBreadEnd_effect : _audio.PutSheetEnd_effect;
        AudioManager.PlayEffect(_effect);
    }

    public void SheetDispenserSwitch()
    {
        // Panned slightly left.
        AudioManager.PlayEffect(_audio.SwitchSheet_effect, -0.4f);
    }
}
