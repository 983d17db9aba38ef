/*
 * Runs the restaurant ambience: indoor and outdoor loops plus door sounds. Each frame the outdoor
 * lowpass cutoff follows how far the background door is open. At the main station, volume and pan
 * targets come from curves read at the camera's x position; other stations use fixed, quieter
 * values, and current values glide toward the targets. OpenDoor and CloseDoor play at the glided
 * door volume and pan, so they match the current view.
 */
using UnityEngine;
using UnityEngine.Audio;

public class RestaurantAudioController : AudioController
{
    [Header("References")]
    public AudioMixer audioMixer;

    AudioHubRestaurant.RestaurantGeneral _audioGeneral;
    StationManager _stationManager;
    BackgroundDoor _backgroundDoor;
    Transform _cameraTransform;
    SASource _indoorAmbienceSource;
    SASource _outdoorAmbienceSource;

    [Header("Settings")]
    public AnimationCurve outdoorAmbienceVolumeCurve;
    public AnimationCurve outdoorAmbiencePanCurve;
    public AnimationCurve doorVolumeCurve;
    public AnimationCurve doorPanCurve;
    private float _outdoorAmbienceVolumeCurrent;
    private float _outdoorAmbiencePanCurrent;
    private float _doorVolumeCurrent;
    private float _doorPanCurrent;
    private float _outdoorAmbienceCutoffFreqCurrent;

    private void Start()
    {
        _audioGeneral = AudioHub.restaurant.general;
        _stationManager = Game.Instance.stationManager;
        _backgroundDoor = Game.Instance.characterManager.backgroundDoor;
        _cameraTransform = Game.Instance.cameraManager.mainCamera.transform;
        _outdoorAmbienceCutoffFreqCurrent = _outdoorAmbienceFreqMin;
    }

    private void Update()
    {
        bool _isExitingRestaurant = _stationManager.IsExitingRestaurant();

        // Example: a half-open door gives 351 + 0.5 × 15649 ≈ 8175 Hz; the name must match a
        // parameter exposed on the mixer.
        _outdoorAmbienceCutoffFreqCurrent = Mathf.Lerp(_outdoorAmbienceFreqMin, _outdoorAmbienceFreqRestaurantMax, _backgroundDoor.GetDoorOpenAmount());
        audioMixer.SetFloat(_outdoorAmbienceCutoffFreqName, _outdoorAmbienceCutoffFreqCurrent);

        float _targetOutdoorAmbienceVolume = 1.0f;
        float _targetOutdoorAmbiencePan = 0.0f;
        float _targetDoorVolume = 1.0f;
        float _targetDoorPan = 0.0f;

        if (_stationManager.station != null &&
            (_stationManager.station.setupType == StationSetupType.MainStation ||
             _stationManager.station.setupType == StationSetupType.None))
        {
            // The curves are read at the negated camera x.
            float _cameraXPos = -_cameraTransform.position.x;
            _targetOutdoorAmbienceVolume = outdoorAmbienceVolumeCurve.Evaluate(_cameraXPos);
            _targetOutdoorAmbiencePan = outdoorAmbiencePanCurve.Evaluate(_cameraXPos);
            _targetDoorVolume = doorVolumeCurve.Evaluate(_cameraXPos);
            _targetDoorPan = doorPanCurve.Evaluate(_cameraXPos);
        }
        else
        {
            // Other stations use fixed, quiet values panned left.
            _targetOutdoorAmbienceVolume = 0.2f;
            _targetOutdoorAmbiencePan = -0.3f;
            _targetDoorVolume = 0.4f;
            _targetDoorPan = -0.3f;
        }

        // Each frame covers 8 × deltaTime of the gap, about 13% at 60 fps.
        _outdoorAmbienceVolumeCurrent = Mathf.Lerp(_outdoorAmbienceVolumeCurrent, _targetOutdoorAmbienceVolume, 8 * Time.deltaTime);
        _outdoorAmbiencePanCurrent = Mathf.Lerp(_outdoorAmbiencePanCurrent, _targetOutdoorAmbiencePan, 8 * Time.deltaTime);
        // While the player leaves the restaurant, the door volume fades to zero.
        _doorVolumeCurrent = Mathf.Lerp(_doorVolumeCurrent, _isExitingRestaurant ? 0.0f : _targetDoorVolume, 8 * Time.deltaTime);
        _doorPanCurrent = Mathf.Lerp(_doorPanCurrent, _targetDoorPan, 8 * Time.deltaTime);

        // While the player leaves, neither ambience loop is refreshed.
        if (_isExitingRestaurant == false)
        {
            _indoorAmbienceSource = AudioManager.PlayLoop(_audioGeneral.indoorAmbience, _indoorAmbienceSource);
            _outdoorAmbienceSource = AudioManager.PlayLoop(_audioGeneral.outdoorAmbience, _outdoorAmbienceSource, _outdoorAmbiencePanCurrent, _outdoorAmbienceVolumeCurrent);
        }
    }

    public void OpenDoor()
    {
        AudioManager.PlayEffect(_audioGeneral.doorOpen, _doorPanCurrent, _doorVolumeCurrent);
        AudioManager.PlayEffect(_audioGeneral.doorBellOpen, _doorPanCurrent, _doorVolumeCurrent);
    }

    public void CloseDoor()
    {
        AudioManager.PlayEffect(_audioGeneral.doorClose, _doorPanCurrent, _doorVolumeCurrent);
        AudioManager.PlayEffect(_audioGeneral.doorBellClose, _doorPanCurrent, _doorVolumeCurrent);
    }
}
