/*
 * Plays, positions and fades a character's sounds, and loads and unloads its audio clip groups as
 * the character moves through its visit. Setup caches scene references and must run before Tick.
 * Each Tick eases a shared volume and pan toward targets taken from the station layout or the
 * camera distance, then applies them to the most recent voice effect and the most recent FX. Play
 * methods start one-shot effects on two separate channels, so each new sound cuts off only the
 * previous one on its own channel. Loop methods keep the source they get back and hand it in again
 * on the next call.
 */
using UnityEngine;
using UnityEngine.Audio;


[System.Serializable]
public class CharacterAudio : CharacterSubComponent
{
    /// <summary>
    /// Records a played source, the PlayID it had when started, and the effect it played. Later
    /// fades and level updates touch the source only while its PlayID still matches and it is not
    /// done. The effect's own volume is the base for any level change.
    /// </summary>
    private struct LastPlayedCharachterSoundSource
    {
        public SASource soundSource;
        public SAEffect effect;
        public int playID;

        public LastPlayedCharachterSoundSource(SASource soundSource, int playID, SAEffect effect)
        {
            this.soundSource = soundSource;
            this.playID = playID;
            this.effect = effect;
        }
    }

    /// <summary>
    /// Each Play method reads its clip from one of these groups, which the lifecycle methods below
    /// load and unload in stages.
    /// </summary>
    public CharacterAudioPack audioPack;
    private StationManager _stationManager;
    private Camera _mainCamera;
    private Transform _charachterPivot;
    /// <summary>
    /// Maps a distance in world units to a volume factor, used both for the camera distance and for
    /// the fixed food preparation station distance.
    /// </summary>
    private AnimationCurve _audioVolumeFromDistanceCurve;

    /// <summary>
    /// The target is recomputed every tick, and the current value eases toward it; only the current
    /// value is applied to sounds.
    /// </summary>
    private float _targetAudioVolume;
    private float _currentAudioVolume;
    private float _toolAudioVolumeTarget;
    /// <summary>
    /// Pan starts at -1, fully left in Unity's panStereo range of -1 to 1, so the first ticks slide
    /// toward the target instead of jumping.
    /// </summary>
    private float _targetAudioPan = -1;
    private float _currentAudioPan = -1;

    /// <summary>
    /// Separate voice and FX channels, so PlayCharacterEffect fades only lastSound and
    /// PlayCharacterSFX fades only lastSFX, and a voice line and its FX can overlap.
    /// </summary>
    private LastPlayedCharachterSoundSource lastSound;
    private LastPlayedCharachterSoundSource lastSFX;

    [System.NonSerialized]
    private SASource _idleLoopSource;
    [System.NonSerialized]
    private int _idleLoopSourceID;

    [System.NonSerialized]
    private SASource _chewingLoopSource;
    [System.NonSerialized]
    private int _chewingLoopSourceID;

    [System.NonSerialized]
    private SASource _walkingLoopSource;
    [System.NonSerialized]
    private int _walkingLoopSourceID;

    private bool _walkLoop;

    /// <summary>
    /// Seconds used for every fade-out started by FadeOutLastSound.
    /// </summary>
    private const float FADE_OUT_TIME = 0.2f;

    /// <summary>
    /// Units per second given to MoveTowards: at 5, volume crosses 0 to 1 in 0.2 s, and at 10, pan
    /// crosses -1 to 1 in 0.2 s.
    /// </summary>
    private const float AUDIO_LEVEL_SPEED = 5.0f;
    private const float AUDIO_PAN_SPEED = 10.0f;

    /// <summary>
    /// The volume used at a sub-station is evaluated once here, from the distance between the
    /// character pivot and the food preparation station's camera setup, and is not refreshed if the
    /// character later moves.
    /// </summary>
    public override void Setup()
    {
        base.Setup();

        _stationManager = Game.Instance.stationManager;
        _mainCamera = Game.Instance.cameraManager.mainCamera;
        _charachterPivot = character.characterAnimator.characterPivot;
        _audioVolumeFromDistanceCurve = Game.Instance.animationCurveHub.characterAudio.audioVolumeFromDistance;

        var foodStation = _stationManager.GetStation(StationType.FoodPreparation);
        var distance = Vector3.Distance(_charachterPivot.position, foodStation.cameraSetup.position);
        _toolAudioVolumeTarget = _audioVolumeFromDistanceCurve.Evaluate(distance);
        
    }

    public override void Tick()
    {
        base.Tick();

        // The level is updated first, so the walking loop started next uses this frame's pan and
        // volume.
        AudioLevelTick();
        WalkingLoopTick();

        
    }

    /// <summary>
    /// Load stages: locomotion and entrance here, then serving, tasting, idle and hand impacts when
    /// moving to serving. Entrance unloads after sitting down, and tasting unloads on standing up.
    /// Serving and hand impacts unload after standing up while exiting loads. Exiting unloads when
    /// exiting completes, and locomotion unloads on deactivation.
    /// </summary>
    public void Activte()
    {
        audioPack.locomotion.Load();
        audioPack.entrance.Load();
    }

    public void MovingToServing()
    {

        audioPack.plateServing.Load();
        audioPack.tasting.Load();
        audioPack.idle.Load();
        audioPack.handImpacts.Load();
    }

    public void SitDownCompleted()
    {
        audioPack.entrance.UnLoad();
    }

    public void StandUp()
    {
        audioPack.tasting.UnLoad();
    }

    public void StandUpCompleted()
    {
        audioPack.plateServing.UnLoad();
        audioPack.handImpacts.UnLoad();
        audioPack.exiting.Load();
    }

    public void ExetingComplete()
    {
        audioPack.exiting.UnLoad();
    }


    public void OnCharacterDeactivate()
    {
        audioPack.locomotion.UnLoad();
    }

    public void LoadAll()
    {

        audioPack.Load();
    }

    public void UnloadAll()
    {
        audioPack.UnLoad();
    }


    public bool IsAllAudioLoaded()
    {
        return audioPack.IsLoaded();
    }

    /// <summary>
    /// Only clears the walk flag; sounds already playing keep going.
    /// </summary>
    public void ResetAudio()
    {
        _walkLoop = false;
    }

    /// <summary>
    /// Fades the tracked voice and FX sounds; idle, chewing and walking loop sources are not
    /// touched here.
    /// </summary>
    public void StopAllAudio()
    {
        _walkLoop = false;

        FadeOutLastSound(lastSound);
        FadeOutLastSound(lastSFX);
    }

    private void AudioLevelTick()
    {
        // Without a current station, volume and pan stay frozen and tracked sounds are not updated
        // this tick.
        if (_stationManager == null || _stationManager.station == null) { return; }
        

        // At a sub-station, volume is the fixed value from Setup and pan is |x| / 18 - 0.5. For
        // example, x = 0 gives -0.5, x = ±9 gives 0, and x = ±18 gives 0.5, mirrored on both sides
        // of zero.
        if(_stationManager.station.setupType == StationSetupType.SubStation)
        {
            
            _targetAudioVolume = _toolAudioVolumeTarget;
            var x = (Mathf.Abs(_charachterPivot.position.x) / 18.0f) - .5f;
            _targetAudioPan = x;
        }
        else
        {
            // Otherwise volume follows the curve at the distance to the main camera, and pan comes
            // from the character's position relative to that camera.
            var distance = Vector3.Distance(_charachterPivot.position, _mainCamera.transform.position);
            _targetAudioVolume = _audioVolumeFromDistanceCurve.Evaluate(distance);

            _targetAudioPan = SimplyAudio.GetPan(_charachterPivot.position, _mainCamera);
        }

        // MoveTowards caps each step at deltaTime times the speed, so at 60 fps volume moves at
        // most about 0.083 per frame and pan about 0.167.
        _currentAudioVolume = Mathf.MoveTowards(_currentAudioVolume, _targetAudioVolume, Time.deltaTime * AUDIO_LEVEL_SPEED);
        _currentAudioPan = Mathf.MoveTowards(_currentAudioPan, _targetAudioPan, Time.deltaTime * AUDIO_PAN_SPEED);

        // Only the two tracked one-shots are adjusted; loop sources keep the pan and volume they
        // were given when last played.
        SetAudioLevel(lastSound, _currentAudioVolume, _currentAudioPan);
        SetAudioLevel(lastSFX, _currentAudioVolume, _currentAudioPan);
    }

    



    public void SetWalkLoop(bool walkLoop)
    {
        _walkLoop = walkLoop;
    }

    public void WalkingLoopTick()
    {
        // Runs every tick while the flag is set, passing back the previous source along with the
        // current pan and volume.
        if (_walkLoop && audioPack.locomotion.walkingLoop != null)
        {
            _walkingLoopSource = AudioManager.PlayLoop(audioPack.locomotion.walkingLoop, _walkingLoopSource, 
                _currentAudioPan, _currentAudioVolume, float.MinValue);
            
            // Holds -1 when PlayLoop returned no source.
            _walkingLoopSourceID = _walkingLoopSource != null ? _walkingLoopSource.PlayID : -1;
        }
    }


    public void PlayIdleLoop()
    {
        // Uses the pan and volume current at the moment of the call; AudioLevelTick does not
        // adjust this loop afterwards.
        if (audioPack.idle.idleLoop != null)
        {
            _idleLoopSource = AudioManager.PlayLoop(audioPack.idle.idleLoop, _idleLoopSource, 
                _currentAudioPan, _currentAudioVolume, float.MinValue);
            
            _idleLoopSourceID = _idleLoopSource != null ? _idleLoopSource.PlayID : -1;
        }
    }

    public void PlayIdleBreaker()
    {
        PlayCharacterEffect(audioPack.idle.idleBreakEffect);
    }

    public void PlayIdleBreakerSecondary()
    {
        PlayCharacterEffect(audioPack.idle.idleBreakSecondaryEffect);
    }

    public void PlayPhoneFX()
    {
        // Plays only when the current volume is above 0.4. The source is not tracked, so later
        // effects do not fade it and ticks do not change its level.
        if (audioPack.idle.phoneFX != null && _currentAudioVolume > 0.4f)
        {
            AudioManager.PlayEffect(audioPack.idle.phoneFX, _currentAudioPan, _currentAudioVolume, -1);
        }
    }

    public void PlayPhonePhotoFX()
    {
        if (audioPack.idle.phonePhotoFX != null && _currentAudioVolume > 0.4f)
        {
            AudioManager.PlayEffect(audioPack.idle.phonePhotoFX, _currentAudioPan, _currentAudioVolume, -1);
        }
    }

    public void PlayGreeting()
    {
        PlayCharacterEffect(audioPack.entrance.greeting);
    }

    public void PlayGoodbye()
    {
        PlayCharacterEffect(audioPack.exiting.godbye);
    }

    public void PlayPlateEnter()
    {
        PlayCharacterEffect(audioPack.plateServing.plateEnter);
    }

    public void PlayPlateEnterFX()
    {
        PlayCharacterSFX(audioPack.plateServing.plateEnterFX);
    }

    

    public void PlayPlateEnterEmpty()
    {
        PlayCharacterEffect(audioPack.plateServing.plateEnterEmpty);
    }

    public void PlayPlateEnterEmptyFX()
    {
        PlayCharacterSFX(audioPack.plateServing.plateEnterEmptyFX);
    }

    public void PlayPlateEnterHappy()
    {
        PlayCharacterEffect(audioPack.plateServing.plateEnterHappy);
    }

    public void PlayPlateEnterHappyFX()
    {
        PlayCharacterSFX(audioPack.plateServing.plateEnterHappyFX);
    }

    public void PlayPlateEnterUnsure()
    {
        PlayCharacterEffect(audioPack.plateServing.plateEnterUnsure);
    }

    public void PlayPlateEnterUnsureFX()
    {
        PlayCharacterSFX(audioPack.plateServing.plateEnterUnsureFX);
    }

    public void PlayPlateEnterIndifrent()
    {
        PlayCharacterEffect(audioPack.plateServing.plateEnterIndifirent);
    }

    public void PlayPlateEnterIndifrentFX()
    {
        PlayCharacterSFX(audioPack.plateServing.plateEnterIndifirenFX);
    }


    public void PlaySitDown()
    {
        PlayCharacterEffect(audioPack.entrance.sitDown);
    }

    public void PlaySitDownFX()
    {
        PlayCharacterSFX(audioPack.entrance.sitDownFX);
    }

    public void PlayLeaving()
    {
        PlayCharacterEffect(audioPack.plateServing.leaving);
    }

    public void PlayLeavingFX()
    {
        PlayCharacterSFX(audioPack.plateServing.leavingFX);
    }

    

    public void PlayPickUpFood()
    {
        PlayCharacterEffect(audioPack.plateServing.pickUpFood);
    }

    public void PlayPickUpFoodFX()
    {
        PlayCharacterSFX(audioPack.plateServing.pickUpFoodFX);
    }

    public void PlayPutChopsticksDown()
    {
        PlayCharacterEffect(audioPack.plateServing.putChopstickDown);
    }

    public void PlayPutChopsticksDownFX()
    {
        PlayCharacterSFX(audioPack.plateServing.putChopstickDownFX);
    }

    public void PlayFingerOnTable()
    {
        PlayCharacterEffect(audioPack.handImpacts.fingerOnTable);
    }

    public void PlayHandOnTable()
    {
        PlayCharacterEffect(audioPack.handImpacts.handOnTable);
    }

    public void PlayMuffledHandClap()
    {
        PlayCharacterEffect(audioPack.handImpacts.handClapMuffled);
    }

    public void PlayHandClapSmall()
    {
        PlayCharacterEffect(audioPack.handImpacts.handClapSmall);
    }

    public void Poke()
    {
        PlayCharacterEffect(audioPack.plateServing.poke);
    }

    public void PokeEating()
    {
        PlayCharacterEffect(audioPack.plateServing.pokeEating);
    }

    public void PlayLoveRetion()
    {
        PlayCharacterEffect(audioPack.tasting.loveReaction);
    }

    public void PlayLoveRetionFX()
    {
        PlayCharacterSFX(audioPack.tasting.loveReactionFX);
    }

    public void PlayLikeReaction()
    {
        PlayCharacterEffect(audioPack.tasting.likeReaction);
    }

    public void PlayLikeReactionFX()
    {
        PlayCharacterSFX(audioPack.tasting.likeReactionFX);
    }

    public void PlayLikeReactionSecondary()
    {
        PlayCharacterEffect(audioPack.tasting.likeReactionSecondary);
    }

    public void PlayLikeReactionSecondaryFX()
    {
        PlayCharacterSFX(audioPack.tasting.likeReactionSecondaryFX);
    }

    public void PlayDislikeReaction()
    {
        PlayCharacterEffect(audioPack.tasting.dislikeReaction);
    }

    public void PlayDislikeReactionFX()
    {
        PlayCharacterSFX(audioPack.tasting.dislikeReactionFX);
    }

    public void PlayDislikeReactionSecondary()
    {
        PlayCharacterEffect(audioPack.tasting.dislikeReactionSecondary);
    }

    public void PlayDislikeReactionSecondaryFX()
    {
        PlayCharacterSFX(audioPack.tasting.dislikeReactionSecondaryFX);
    }

    public void PlayHateReaction()
    {
        PlayCharacterEffect(audioPack.tasting.hateReaction);
    }

    public void PlayHateReactionFX()
    {
        PlayCharacterSFX(audioPack.tasting.hateReactionFX);
    }

    public void PlaySpicyReaction()
    {
        PlayCharacterEffect(audioPack.tasting.spicyReaction);
    }

    public void PlaySpicyReactionFX()
    {
        PlayCharacterSFX(audioPack.tasting.spicyReactionFX);
    }

    public void PlayChewingSound()
    {
    }

    public void PlaySwallow()
    {
        PlayCharacterEffect(audioPack.tasting.swallow);
    }
    

    public void PlayChewingLoop()
    {
        // Same pattern as the idle loop: the previous source goes back in and the returned one is
        // kept for the next call.
        _chewingLoopSource = AudioManager.PlayLoop(audioPack.tasting.chewingLoop, _chewingLoopSource,
            _currentAudioPan, _currentAudioVolume, float.MinValue);

        _chewingLoopSourceID = _chewingLoopSource != null ? _chewingLoopSource.PlayID : -1;
    }

    /// <summary>
    /// Skips sources that are null, finished, or now report a different PlayID than the one
    /// recorded, so a source reused for another play is left alone.
    /// </summary>
    private void FadeOutLastSound(LastPlayedCharachterSoundSource lastPlayed)
    {
        if (lastPlayed.soundSource != null &&
            lastPlayed.soundSource.PlayID == lastPlayed.playID &&
            !lastPlayed.soundSource.IsDone())
        {
            lastPlayed.soundSource.FadeOut(FADE_OUT_TIME);
        }
    }

    /// <summary>
    /// The previous voice effect fades even when the new effect is null, so a missing clip still
    /// silences the last line. The PlayID is read right after playing and becomes the match key for
    /// later fades and level updates.
    /// </summary>
    private void PlayCharacterEffect(SAEffect effect)
    {
        FadeOutLastSound(lastSound);

        if (effect != null)
        {
            var source = AudioManager.PlayEffect(effect, _currentAudioPan, _currentAudioVolume, -1);
            int id = source.PlayID;
            lastSound = new LastPlayedCharachterSoundSource(source, id, effect);
        }

       
    }

    /// <summary>
    /// Same as PlayCharacterEffect, but on the FX channel, so it never fades a voice effect.
    /// </summary>
    private void PlayCharacterSFX(SAEffect effect)
    {
        FadeOutLastSound(lastSFX);

        if (effect != null)
        {
            var source = AudioManager.PlayEffect(effect, _currentAudioPan, _currentAudioVolume, -1);
            int id = source.PlayID;
            lastSFX = new LastPlayedCharachterSoundSource(source, id, effect);
        }
    }

    /// <summary>
    /// Volume is the effect's own volume times the shared factor. For example, an effect volume of
    /// 0.8 with a factor of 0.5 gives a source volume of 0.4. Pan is applied unchanged.
    /// </summary>
    private void SetAudioLevel(LastPlayedCharachterSoundSource lastPlayed, float audioVolume, float audioPan)
    {
        if (lastPlayed.soundSource != null &&
            lastPlayed.soundSource.PlayID == lastPlayed.playID &&
            !lastPlayed.soundSource.IsDone())
        {
            lastPlayed.soundSource.Source.volume = lastPlayed.effect.GetVolume() * audioVolume;
            lastPlayed.soundSource.Source.panStereo = audioPan;
        }
    }

    /// <summary>
    /// Return the eased values, not the targets.
    /// </summary>
    public float GetAudioVolume()
    {
        return _currentAudioVolume;
    }

    public float GetAudioPan()
    {
        return _currentAudioPan;
    }
}
