/*
 * Plays the shape machine's sounds in response to outside calls. Extruding, the rice hose, the
 * girth lever and the twist knob each get start, per-frame update and end calls, and the buttons
 * get one-shot effects. Start caches the restaurant hub's shaper-tool audio group and the shaper
 * tool, so it must run after AudioHub.SetRefs. Each lever or knob start call caches the
 * ShapePropertyInfo that its update and end calls read, so those calls need a start call first.
 * Loops stay alive only while their update method keeps passing the previously returned source
 * back to PlayLoop.
 */
using UnityEngine;
using System;

public class ShaperToolAudioController :  AudioController {

    [Header("References")]
    public ShapePanelControlLever controlLever;
    public ShapePanelControlLever girthLever;

    ShaperTool _shaperTool;
	AnimationCurveHub.ShapeMachine _curves;
    AudioHubRestaurant.ShaperTool _audio;

    SASource _extrudingLoopSource;
    /// <summary>
    /// These hold the PlayIDs of the last start and end effects. The value -1 means none has played
    /// yet, so nothing is stopped before the first play.
    /// </summary>
    int _extrudingStartSourceID = -1;
    int _extrudingEndSourceID = -1;
    SASource _extrudingEmptyLoopSource;
    SASource _riceHoseLoopSource;

	ShapePropertyInfo _leverSpeedPropertyInfo;
	ShapePropertyInfo _girthLeverPropertyInfo;
	ShapePropertyInfo _twistPropertyInfo;

    /// <summary>
    /// This pitch offset eases toward -0.1 while material is extruding and toward +0.2 while the
    /// machine runs empty.
    /// </summary>
    float _extrusionExtraPitch = 0;

    private void Start() {

        _curves = RootBehaviour<Game>.Instance.animationCurveHub.shapeMachine;
        _audio = AudioHub.restaurant.shaperTool;
        
        _shaperTool = RootBehaviour<Game>.Instance.toolManager.ToolTypeToTool(ToolType.ShaperTool) as ShaperTool;
    }

    public void ExtrudingStart() {

        // Play start effect
        if (_extrudingStartSourceID > -1) {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_extrudingStartSourceID);
        }
        _extrudingStartSourceID = AudioManager.PlayEffect(_audio.StartExtruding_effect).PlayID;

        // ExtrudingUpdate reads this info's value, so ExtrudingStart must run before the first
        // update.
        _leverSpeedPropertyInfo = controlLever.GetLeverSpeedPropertyInfo();
    }

    public void ExtrudingUpdate(bool isExtruding) {

        // Extruding loop
		float speed = Mathf.Clamp01(_leverSpeedPropertyInfo.value);
		// Lever speed in 0..1 maps to a pitch of 1..1.2; for example, speed 0.5 gives pitch 1.1.
		float pitch = 1 + speed * 0.2f;

        if (isExtruding) {

            // Lerp with factor 8 * deltaTime closes about 13% of the gap per frame at 60 fps
            // (8/60), giving a smooth dip.
            _extrusionExtraPitch = Mathf.Lerp(_extrusionExtraPitch, -0.1f, 8 * Time.deltaTime);

            // Each frame refreshes only one of the two loops, the full one or the empty one,
            // depending on isExtruding.
            _extrudingLoopSource = AudioManager.PlayLoop(_audio.ExtrudingLoop_loop, _extrudingLoopSource, -0.2f, 1f, pitch + _extrusionExtraPitch);
        } else {

            _extrusionExtraPitch = Mathf.Lerp(_extrusionExtraPitch, 0.2f, 4 * Time.deltaTime);
            _extrudingEmptyLoopSource = AudioManager.PlayLoop(_audio.ExtrudingLoopEmpty_loop, _extrudingEmptyLoopSource, -0.2f, 1f, pitch + _extrusionExtraPitch);
        }

    }

    public void ExtrudingEnd() {

        // Play end effect
        if (_extrudingEndSourceID > -1) {
            SingleBehaviour<SimplyAudio>.Instance.StopEffectByPlayId(_extrudingEndSourceID);
        }
        _extrudingEndSourceID = AudioManager.PlayEffect(_audio.endExtruding_effect, -0.1f).PlayID;
    }

    public void SpitShape() {
        AudioManager.PlayEffect(_audio.SpitOutShape_effect, -0.1f);
    }

    public void RiceButtonTouchStart() {
        AudioManager.PlayEffect(_audio.RiceHoseOnTouch_effect, -0.1f);
    }

    public void RiceButtonTouchUpdate() {
        // Passing back the stored source keeps a single hose loop going for as long as this is
        // called every frame.
        _riceHoseLoopSource = AudioManager.PlayLoop(_audio.RiceHoseLoop, _riceHoseLoopSource);
    }

    public void RiceButtonTouchEnd() {
        AudioManager.PlayEffect(_audio.RiceHoseTouchRelease_effect, -0.1f);
    }

    public void SpitRice() {
        AudioManager.PlayEffect(_audio.RiseHoseSpitRice_effect, -0.2f);
    }

    public void RiceNotification() {
        AudioManager.PlayEffect(_audio.RiceNotification_effect, -0.1f);
    }

    public void NextShapeButton() {
        AudioManager.PlayEffect(_audio.SelectShape_1_effect);
        // This reuses the extrude end effect with a random pitch between 1.01 and 1.05, so
        // repeated presses vary slightly.
        AudioManager.PlayEffect(_audio.endExtruding_effect, -0.1f, 0.6f, UnityEngine.Random.Range(1.01f, 1.05f));
    }

    public void PreviousShapeButton() {
        AudioManager.PlayEffect(_audio.SelectShape_2_effect);
        AudioManager.PlayEffect(_audio.endExtruding_effect, -0.1f, 0.6f, UnityEngine.Random.Range(1.01f, 1.05f));
    }

    public void GirthLeverTouchStart() {
        _girthLeverPropertyInfo = _shaperTool.GetGirthInfo();
        AudioManager.PlayEffect(_audio.SliderTouchStart_effect, 0.1f);
    }

	/// <summary>
	/// This is the girth level that last triggered a click. It is not reset on touch start, so it
	/// carries over between touches.
	/// </summary>
	float _girthLastLevel = 0;
	public void GirthLeverTouchUpdate() {
		float a = Mathf.Clamp01(_girthLeverPropertyInfo.value);
		// A click plays only after the lever moves more than 0.1 from the last click level; for
		// example, going from 0.30 to 0.41 clicks, but going to 0.39 does not.
		if (Mathf.Abs(a - _girthLastLevel) > 0.1f) {

			float pitch = 1 + a * 0.2f;

			AudioManager.PlayEffect(_audio.SliderTouchSingleClick_NEW_effect, 0.1f, 0.8f, pitch);
			_girthLastLevel = a;
		}
    }

    public void GirthLeverTouchEnd() {

        float a = Mathf.Clamp01(_girthLeverPropertyInfo.value);
        float pitch = 1 + a * 0.2f;

        AudioManager.PlayEffect(_audio.SliderTouchStartEnd_effect, 0.1f, 1f, pitch);
    }

    public void TwistTouchStart() {

        _twistPropertyInfo = _shaperTool.GetTwistInfo();

        AudioManager.PlayEffect(_audio.ShapeMachineRoundKnobTouchStart_effect, 0.1f);
    }

	float _twistLastLevel = 0;
	public void TwistTouchUpdate() {

        float a = Mathf.Clamp01(_twistPropertyInfo.value);
        // The threshold is 0.08 here, finer than the girth lever's, so the knob clicks a little
        // more often over the same travel.
        if (Mathf.Abs(a - _twistLastLevel) > 0.08f) {

            float pitch = 1 + a * 0.2f;
            AudioManager.PlayEffect(_audio.RoundKnobSpinDragging, 0.1f, 0.8f, pitch);
            _twistLastLevel = a;
        }
    }
	
	public void TwistTouchEnd() {

        float a = Mathf.Clamp01(_twistPropertyInfo.value);
        float pitch = 1 + a * 0.2f;

        // The release pitch follows the knob's final position, using the same 1..1.2 mapping as
        // the dragging clicks.
        AudioManager.PlayEffect(_audio.ShapeMachineRoundKnobTouchEnd_effect, 0.1f, 1, pitch);
    }

}
