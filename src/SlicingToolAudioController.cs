/*
 * Plays knife swoosh and cutting-board hit sounds from the finger's path while slicing.
 * KnifeSoundsStart resets per-gesture state, and then KnifeSoundsUpdate is called every frame with
 * the touch. SetTrailTransform supplies the transform that both effects are played at. Swooshes
 * that come in quick succession are turned down by easing a volume toward a lower target.
 */
using UnityEngine;

public class SlicingToolAudioController : AudioController {
    
    [Header("Sound effects")]
    public SAEffect knifeSwooshEffect;
    public SAEffect cuttingBoardHitEffect;
    
    int _knifeSwooshEffectID = -1;
    int _cuttingBoardHitEffectID = -1;
    Transform _trailTransform;

    /// <summary>
    /// The angle is in degrees, as Vector2.Angle returns.
    /// </summary>
    const float _MinSwooshAngleDeviation = 45;

    Vector2 _audioPrevTouchDir;
    int _audioTouchFrames;
    float _audioTouchMagnitudeAtRestTimer;
    float _swooshVolumeTarget = 1;
    float _swooshVolumeCurrent = 1;

    bool _didPlayHighMagnitudeStart;
    float _timeOnLastSwoosh = 0;
    int _swooshSpamCount = 0;

	public void SetTrailTransform(Transform trailTransform) {
		_trailTransform = trailTransform;
	}

    public void KnifeSoundsStart() {

        _audioTouchFrames = 0;
        _audioTouchMagnitudeAtRestTimer = 0;
        _timeOnLastSwoosh = 0;
        _didPlayHighMagnitudeStart = false;
        _swooshVolumeTarget = 1;
    }

    public void KnifeSoundsUpdate(STTouch touch) {

        // Get touch dir
        Vector2 t = new Vector2(touch.Position.x / Screen.width, touch.Position.y / Screen.height);
        Vector2 p = new Vector2(touch.PrevPosition.x / Screen.width, touch.PrevPosition.y / Screen.height);
        float touchMagnitude = Mathf.Abs((t - p).magnitude);
        _swooshVolumeCurrent = Mathf.Lerp(_swooshVolumeCurrent, _swooshVolumeTarget, 6f * Time.deltaTime);

        // Play swoosh
        if (_audioTouchFrames > 1) {

            if (touchMagnitude > 0.05f) {

                // The direction points from the current position back to the previous one, which
                // is the reverse of the finger's motion.
                Vector2 d = (touch.PrevPosition - touch.Position).normalized;

                float angle = Vector2.Angle(d, _audioPrevTouchDir);
                float dot = Vector2.Dot(d, _audioPrevTouchDir);

                // Knifeswoosh
                if (angle > _MinSwooshAngleDeviation || dot < 0 || _audioTouchMagnitudeAtRestTimer > 0.3f || !_didPlayHighMagnitudeStart) {

                    if (_knifeSwooshEffectID > -1) {
                        SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_knifeSwooshEffectID);
                    }
                    _knifeSwooshEffectID = AudioManager.PlayEffect(knifeSwooshEffect, _trailTransform, _swooshVolumeCurrent).PlayID;
                    _timeOnLastSwoosh = Time.time;
                    _swooshSpamCount++;
                    _didPlayHighMagnitudeStart = true;
                }

                // Cuttingboard hit
                if (t.y < 0.3f) {
                    float downDot = Vector2.Dot(d, Vector2.down);

                    // Because d is reversed, a negative dot with down means the finger is moving
                    // downward in the bottom 30% of the screen.
                    if (downDot < 0) {
                        if (_cuttingBoardHitEffectID > -1) {
                            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_cuttingBoardHitEffectID);
                        }
                        _cuttingBoardHitEffectID = AudioManager.PlayEffect(cuttingBoardHitEffect, _trailTransform).PlayID;
                    }
                }

                _audioPrevTouchDir = d;
                _audioTouchMagnitudeAtRestTimer = 0;

            } else {
                _audioTouchMagnitudeAtRestTimer += Time.deltaTime;
            }
        }

        if (Time.time - _timeOnLastSwoosh > 0.5f) {
            _swooshVolumeTarget = 1;
            _swooshSpamCount = 0;

        } else {

            if (_swooshSpamCount >= 3) {
                _swooshVolumeTarget = 0.6f;
            }
        }


        _audioTouchFrames++;
    }
}
