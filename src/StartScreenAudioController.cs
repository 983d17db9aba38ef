/*
 * Keeps the outdoor ambience loop playing on the start screen until the player heads to the
 * restaurant, and sets the mixer's cutoff at startup. Start reads AudioHub.start, so SetRefs must
 * have run first.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class StartScreenAudioController : AudioController {
	
	[Header("References")]
	public AudioMixer audioMixer;

	[Header("Settings")]
    public float[] outdoorAmbienceStartingTimes;

	AudioHubStartScene _audioHub;
	StartScreenLogic _startScreenLogic;

    SASource _outdoorAmbienceSource;

    void Start () {
		
		_startScreenLogic = RootBehaviour<StartGame>.Instance.startScreenLogic;
        _audioHub = AudioHub.start;

		audioMixer.SetFloat(_outdoorAmbienceCutoffFreqName, _outdoorAmbienceFreqStartScreenMax);
    }

	void Update () {

        if (!_startScreenLogic.IsGoingToRestaurant()) {

            bool didCreateLoopSourceIfnull = _outdoorAmbienceSource == null;
            _outdoorAmbienceSource = AudioManager.PlayLoop(_audioHub.outdoorAmbience, _outdoorAmbienceSource, 0, 0.5f);
            // A newly created loop jumps to a random entry of outdoorAmbienceStartingTimes, so the
            // ambience does not always begin at the same spot. The array must not be empty.
            if (didCreateLoopSourceIfnull && _outdoorAmbienceSource != null) {
                _outdoorAmbienceSource.Source.time = outdoorAmbienceStartingTimes[UnityEngine.Random.Range(0, outdoorAmbienceStartingTimes.Length)];
            }
        }
    }
}
