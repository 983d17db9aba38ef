/*
 * Plays pooled sound effects and looping sounds. Start builds a fixed array of effect sources,
 * which GetSrc hands out round-robin, and a stack of loop sources that PlayLoop pops and
 * ReturnLoopSource pushes back. Each play configures the AudioSource from the effect's settings
 * through ConfigSource and stamps the source with a new PlayID. The volume, stop and fade methods
 * use that ID to find the source again. Loop callers keep the returned source and pass it back on
 * later calls; while it still plays the same loop, only its timestamp is refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An order of -1100 runs this component's callbacks ahead of scripts that keep the default order
/// of 0.
/// </summary>
[DefaultExecutionOrder(-1100)]
public class SimplyAudio : SingleBehaviour<SimplyAudio>
{
    #region Inspector vars

    [Header("Settings")]
    public int EffectSrcCount = 10;
    public int LoopSrcCount = 5;
    public Camera mainCamera;

    #endregion

    #region internal vars

    private Transform trans;

    /// <summary>
    /// Index of the slot GetSrc handed out last; each call starts searching at the slot after it.
    /// </summary>
    private int effectSrcPoolI;
    private SASource[] effectSrcPool;
    private Stack<SASource> loopSrcPool;

    /// <summary>
    /// When set, positional plays farther from it than the effect's or loop's maximum distance are
    /// skipped.
    /// </summary>
    private Transform listener;

    private int playIDCount;

    #endregion

    #region Init

    // Use this for initialization
    void Start()
    {
        trans = this.transform;

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        effectSrcPool = new SASource[EffectSrcCount];

        for (int i = 0; i < EffectSrcCount; i++)
        {
            var newEffSrcObj = new GameObject("Effect Source");
            newEffSrcObj.transform.parent = trans;
            effectSrcPool[i] = newEffSrcObj.AddComponent<SASource>();
            // Started right away so the pool is usable before this Start returns.
            effectSrcPool[i].Start();
        }

        loopSrcPool = new Stack<SASource>();

        for (int i = 0; i < LoopSrcCount; i++)
        {
            var newLoopSrcObj = new GameObject("Loop Source");
            newLoopSrcObj.transform.parent = trans;
            var s = newLoopSrcObj.AddComponent<SASource>();
            s.Start();
            loopSrcPool.Push(s);
        }

        effectSrcPoolI = 0;
        playIDCount = 0;
    }

    #endregion

    #region public

    public void SetListener(Transform transform)
    {
        listener = transform;
    }

    public void PlayEffect(SAEffect effect, Vector3 position)
    {
        if (effect == null)
        {
            return;
        }

        // Culls by the effect's maximum distance, Distance.y; with no listener set, nothing is
        // culled.
        if (listener != null && Vector3.Distance(position, listener.position) > effect.Distance.y)
        {
            return;
        }

        // A nonzero Delay waits in a coroutine and only then takes a pool slot, so no slot is held
        // during the wait.
        if (effect.Delay != 0.0f)
        {
            StartCoroutine(DelayedPlayEffect(effect, position));
            return;
        }

        var src = GetSrc();

        if (src == null)
        {
            return;
        }

        // This overload doesn't reset KeepPlaying or DontOverride; the slot keeps whatever its
        // previous play set.
        ConfigSource(src.Source, effect, false);
        src.PlayID = getPlayID();
        src.transform.position = position;
        src.Play();
    }

    /// <summary>
    /// Only the effect pool is searched, here and in the stop and fade methods below, so IDs given
    /// to loop sources are not matched.
    /// </summary>
    public void SetVolumeByPlayId(int PlayID, float volume)
    {
        for (int i = 0; i < effectSrcPool.Length; i++)
        {
            SASource src = effectSrcPool[i];

            if (src.PlayID != PlayID)
            {
                continue;
            }

            if (src.Source != null)
            {
                src.Source.volume = volume;
            }
        }
    }

    public void StopEffectByPlayId(int PlayID)
    {
        for (int i = 0; i < effectSrcPool.Length; i++)
        {
            SASource src = effectSrcPool[i];

            if (src.PlayID != PlayID)
            {
                continue;
            }

            src.Stop();
        }
    }

    public void StopAllEffects()
    {
        for (int i = 0; i < effectSrcPool.Length; i++)
        {
            SASource src = effectSrcPool[i];

            // Sources marked KeepPlaying survive this call; the internal PlayEffect and
            // PlaySequence clear that flag on each new play.
            if (src.KeepPlaying == false)
            {
                src.Stop();
            }
        }
    }

    public void FadeOutEffectByPlayId(int PlayID, float duration)
    {
        for (int i = 0; i < effectSrcPool.Length; i++)
        {
            SASource src = effectSrcPool[i];

            if (src.PlayID != PlayID)
            {
                continue;
            }

            src.FadeOut(duration);
        }
    }

    #endregion

    #region private

    private int getPlayID()
    {
        // IDs run from 1 to 99999 and then wrap to 0, so after 100000 plays an old ID can match a
        // new play.
        playIDCount = (playIDCount + 1) % 100000;

        return playIDCount;
    }

    private IEnumerator DelayedPlayEffect(SAEffect effect, Vector3 position)
    {
        // WaitForSeconds uses scaled time, so the delay stretches or stalls with Time.timeScale.
        yield return new WaitForSeconds(effect.Delay);

        var src = GetSrc();

        if (src == null)
        {
            yield return null;
        }

        ConfigSource(src.Source, effect, false);
        src.PlayID = getPlayID();
        src.transform.position = position;
        src.Play();
    }

    public SASource PlayEffectSetPan(SAEffect effect, float volume = 1, float pan = 0, float pitch = -1)
    {
        if (effect != null)
        {
            SASource src = PlayEffect(effect, volume, pitch);
            // Set after playback starts, this replaces the Pan that ConfigSource took from the
            // effect.
            src.Source.panStereo = pan;

            return src;
        }
        return null;
    }

    public SASource PlayEffectDelayed(SAEffect effect, float volume = 1, float pan = 0, float pitch = -1, float delay = 0)
    {
        if (effect != null)
        {
            SASource src = PlayEffect(effect, volume, pitch, delay);
            src.Source.panStereo = pan;

            return src;
        }
        return null;
    }

    public SASource PlayEffectSetTrackingTransform(SAEffect effect, Transform trackingTransform,
        float volume = 1, float pitch = -1)
    {
        if (effect != null)
        {
            SASource src = PlayEffect(effect, volume, pitch);
            // Stores the transform on the source and sets an initial pan from the transform's
            // screen position.
            src.panTrackingTransform = trackingTransform;
            src.Source.panStereo = GetPan(trackingTransform.position, mainCamera);

            return src;
        }
        return null;
    }

    public SASource PlayEffectDelayedSetTrackingTransform(SAEffect effect, Transform trackingTransform
        , float volume = 1, float pitch = -1, float delay = 0)
    {
        if (effect != null)
        {
            SASource src = PlayEffect(effect, volume, pitch, delay);
            src.panTrackingTransform = trackingTransform;
            src.Source.panStereo = GetPan(trackingTransform.position, mainCamera);

            return src;
        }
        return null;
    }

    internal SASource PlayEffect(SAEffect effect, float volume = 1, float pitch = -1, float delay = 0)
    {
        if (effect == null)
        {
            return null;
        }

        SASource src = GetSrc();

        if (src == null)
        {
            return null;
        }

        src.KeepPlaying = false;
        src.DontOverride = effect.DontOverride;
        src.PlayID = getPlayID();

        // volume scales the effect's base volume, and a pitch of -1 keeps the effect's own pitch;
        // ConfigSource applies both.
        ConfigSource(src.Source, effect, false, volume, pitch);

        // An explicit delay wins over the effect's own Delay; for example, delay 0.5 with Delay 2
        // uses 0.5.
        if (delay != 0.0f)
        {
            src.PlayDelayed(delay);
        }
        else if (effect.Delay > 0.0f)
        {
            src.PlayDelayed(effect.Delay);
        }
        else
        {
            src.Play();
        }

        return src;
    }

    internal SASource PlaySequence(SAEffect effect, float volume = 1, float pitch = -1)
    {
        if (effect == null)
        {
            return null;
        }

        SASource src = GetSrc();

        if (src == null)
        {
            return null;
        }

        src.KeepPlaying = false;
        src.DontOverride = effect.DontOverride;
        src.PlayID = getPlayID();

        // The source is returned at once, while the coroutine configures and plays each clip in
        // turn.
        StartCoroutine(PlaySequenceSet(src, effect, volume, pitch));

        return src;
    }

    IEnumerator PlaySequenceSet(SASource src, SAEffect effect, float volume = 1, float pitch = -1)
    {
        for (int i = 0; i < effect.Clips.Length; i++)
        {
            SimplyAudio.ConfigSequencedSource(src.Source, effect, i, false, volume, pitch);
            src.Play();
            // Waits for the clip's length in seconds before moving to the next index.
            yield return new WaitForSeconds(src.Source.clip.length);
        }
    }

    internal void StopSource(SASource effectSource, float rollOff)
    {
        if (effectSource == null)
        {
            return;
        }

        effectSource.Source.Stop();
    }

    public SASource PlayLoop(SALoop loop, SASource currentSource)
    {
        // This overload only plays while no listener is set; once a listener exists it always
        // returns null.
        if (loop == null || listener != null)
        {
            return null;
        }

        // A new source is popped only if the caller has none, the source stopped looping, or it
        // plays a different loop; otherwise the same source comes back.
        if (currentSource == null || !currentSource.PlayingLoop || currentSource.CurrentLoop != loop)
        {
            if (loopSrcPool.Count == 0)
            {
                // An empty loop pool yields null; a source that is already playing is never taken.
                return null;
            }

            currentSource = loopSrcPool.Pop();
            ConfigSource(currentSource.Source, loop, true);
            currentSource.PlayingLoop = true;
            currentSource.CurrentLoop = loop;
            currentSource.VolumeMultiplier = 1;
            currentSource.LoopBaseVolume = currentSource.Source.volume;
            currentSource.FirstLoopTime = Time.time;
            currentSource.PlayID = getPlayID();
            currentSource.ContinueFromLastPosition = loop.ContinueFromLastPosition;
            currentSource.Play();
        }

        // Refreshed on every call, while FirstLoopTime is set only when the source is first taken.
        currentSource.LastLoopTime = Time.time;

        return currentSource;
    }

    public SASource PlayLoop(SALoop loop, SASource currentSource, Vector3 position)
    {
        // && binds tighter than ||, so this reads: no loop, or a listener exists and the position
        // lies beyond the loop's maximum distance.
        if (loop == null || listener != null && Vector3.Distance(position, listener.position) > loop.Distance.y)
        {
            return null;
        }

        if (currentSource == null || !currentSource.PlayingLoop || currentSource.CurrentLoop != loop)
        {
            if (loopSrcPool.Count == 0)
            {
                return null;
            }

            currentSource = loopSrcPool.Pop();
            ConfigSource(currentSource.Source, loop, true);
            currentSource.PlayingLoop = true;
            currentSource.CurrentLoop = loop;
            currentSource.LoopBaseVolume = currentSource.Source.volume;
            currentSource.VolumeMultiplier = 1;
            currentSource.FirstLoopTime = Time.time;
            currentSource.PlayID = getPlayID();
            currentSource.ContinueFromLastPosition = loop.ContinueFromLastPosition;
            currentSource.Play();
        }

        currentSource.transform.position = position;
        currentSource.LastLoopTime = Time.time;

        return currentSource;
    }

    public SASource PlayLoop(SALoop loop, SASource currentSource, float volumeMultiplier, float pitch = 1)
    {
        if (loop == null)
        {
            return null;
        }

        if (currentSource == null || !currentSource.PlayingLoop || currentSource.CurrentLoop != loop)
        {
            if (loopSrcPool.Count == 0)
            {
                return null;
            }

            currentSource = loopSrcPool.Pop();
            ConfigSource(currentSource.Source, loop, true);
            currentSource.PlayingLoop = true;
            currentSource.CurrentLoop = loop;
            currentSource.LoopBaseVolume = currentSource.Source.volume;
            currentSource.FirstLoopTime = Time.time;
            // Starts silent. The configured volume is kept in LoopBaseVolume, and the caller's
            // multiplier is stored again on every call below.
            currentSource.Source.volume = 0;
            currentSource.PlayID = getPlayID();
            currentSource.ContinueFromLastPosition = loop.ContinueFromLastPosition;
            currentSource.Play();
        }

        currentSource.LastLoopTime = Time.time;
        currentSource.VolumeMultiplier = volumeMultiplier;
        // Replaces the pitch that ConfigSource chose, even on the first call; the default is 1.
        currentSource.Source.pitch = pitch;

        return currentSource;
    }
    public SASource PlayLoop(SALoop loop, SASource currentSource, Vector3 pos, float volumeMultiplier, float pitch = 1)
    {
        if (loop == null)
        {
            return null;
        }

        // Positions the source after the shared overload, but only when a source was obtained.
        var source = PlayLoop(loop, currentSource, volumeMultiplier, pitch);

        if (source != null)
        {
            source.transform.position = pos;
        }

        return source;
    }

    public SASource PlayLoop(SALoop loop, SASource currentSource, Transform trackingTransform, float volumeMultiplier = 1, float pitch = 1)
    {
        if (loop == null)
        {
            return null;
        }

        var source = PlayLoop(loop, currentSource, volumeMultiplier, pitch);

        if (source != null)
        {
            source.panTrackingTransform = trackingTransform;
            source.Source.panStereo = GetPan(trackingTransform.position, mainCamera);
        }

        return source;
    }

    #endregion

    SASource GetSrc()
    {
        SASource src = null;
        int count = 0;

        // Tries at most one full lap, skipping slots marked DontOverride that are still playing.
        while (src == null && count < effectSrcPool.Length)
        {
            count++;
            // Advancing modulo Length keeps the index in 0..Length-1, so every pool slot is
            // handed out in turn.
            effectSrcPoolI = (effectSrcPoolI + 1) % effectSrcPool.Length;

            SASource testsrc = effectSrcPool[effectSrcPoolI];

            if (testsrc.DontOverride && testsrc.IsDone() == false)
            {
                continue;
            }

            src = testsrc;
        }

        // When every slot is busy, the next slot is taken anyway. For example, with 10 slots and
        // the index at 3, the lap checks slots 4 through 3 and leaves the index at 3, so slot 4 is
        // reused.
        if (src == null)
        {
            effectSrcPoolI = (effectSrcPoolI + 1) % effectSrcPool.Length;
            src = effectSrcPool[effectSrcPoolI];
        }

        // SASource.Start is called on every handout, not only at creation.
        src.Start();

        return src;
    }

    public static void ConfigSource(AudioSource src, SABase effect, bool Loop, float volume = 1, float pitch = -1)
    {
        // GetRandomClip picks the clip; ConfigSequencedSource below takes a fixed index instead.
        src.clip = effect.GetRandomClip();

        src.loop = Loop;

        src.priority = effect.Priority;

        float randPitch;
        if (effect.RandomPitch)
        {
            // For example, PitchRange (0.9, 1.1) with PitchOffset 0.05 gives a pitch from 0.95 to
            // 1.15; without RandomPitch the pitch is 1.05.
            randPitch = Random.Range(effect.PitchRange.x, effect.PitchRange.y) + effect.PitchOffset;
        }
        else
        {
            randPitch = 1f + effect.PitchOffset;
        }

        // -1 means no override; any other value, even 0, replaces the computed pitch.
        if (pitch != -1f)
        {
            src.pitch = pitch;
        }
        else
        {
            src.pitch = randPitch;
        }

        float baseVol = effect.BaseVolume;
        if (effect.RandomVolume)
        {
            baseVol *= Random.Range(effect.VolumeRange.x, effect.VolumeRange.y);
        }

        // For example, volume 0.5, BaseVolume 0.8 and VolumeRange (0.9, 1) give a volume from 0.36
        // to 0.4.
        src.volume = volume * baseVol;


        // Doppler shift is turned off for every source.
        src.dopplerLevel = 0;
        src.rolloffMode = effect.VolumeRooloffMode;
        src.minDistance = effect.Distance.x;
        src.maxDistance = effect.Distance.y;
        // Effects that are not 3D get a blend of 0, which is fully 2D.
        src.spatialBlend = effect.Is3dSound ? effect.SpatialBlend : 0;
        src.spread = effect.Spread;
        src.panStereo = effect.Pan; //PanStereo only works when 2d sound, else should be 0
        src.outputAudioMixerGroup = effect.mixerGroup;
    }

    public static void ConfigSequencedSource(AudioSource src, SABase effect, int clipIndex, bool Loop, float volume = 1, float pitch = -1)
    {
        // Uses the same settings as ConfigSource, but takes the clip at clipIndex so that
        // PlaySequenceSet can step through the clips.
        src.clip = effect.GetClipByIndex(clipIndex);

        src.loop = Loop;

        src.priority = effect.Priority;

        float randPitch;
        if (effect.RandomPitch)
        {
            randPitch = Random.Range(effect.PitchRange.x, effect.PitchRange.y) + effect.PitchOffset;
        }
        else
        {
            randPitch = 1f + effect.PitchOffset;
        }

        if (pitch != -1f)
        {
            src.pitch = pitch;
        }
        else
        {
            src.pitch = randPitch;
        }

        float baseVol = effect.BaseVolume;
        if (effect.RandomVolume)
        {
            baseVol *= Random.Range(effect.VolumeRange.x, effect.VolumeRange.y);
        }

        src.volume = volume * baseVol;
        src.dopplerLevel = 0;
        src.rolloffMode = effect.VolumeRooloffMode;
        src.minDistance = effect.Distance.x;
        src.maxDistance = effect.Distance.y;
        src.spatialBlend = effect.Is3dSound ? effect.SpatialBlend : 0;
        src.spread = effect.Spread;
        src.panStereo = effect.Pan; //PanStereo only works when 2d sound, else should be 0
        src.outputAudioMixerGroup = effect.mixerGroup;
    }

    internal void ReturnLoopSource(SASource loopSrc)
    {
        // Clearing the loop state makes a later PlayLoop that passes this source as currentSource
        // pop a fresh one instead of reusing it.
        loopSrc.Source.Stop();
        loopSrc.PlayingLoop = false;
        loopSrc.CurrentLoop = null;
        loopSrc.panTrackingTransform = null;
        loopSrcPool.Push(loopSrc);
    }

    #region static Functions

    public static float GetPan(float horizontalPixelValue)
    {
        // Maps the screen's left edge to -0.4, the centre to 0 and the right edge to 0.4; for
        // example, x 750 on a 1000-pixel-wide screen gives 0.2. Points off screen fall outside
        // that range.
        return (horizontalPixelValue / Screen.width - 0.5f) * 0.8f;
    }

    public static float GetPan(Vector3 position, Camera camera)
    {
        // Only the screen x coordinate is used; height and depth are ignored.
        Vector3 pos = camera.WorldToScreenPoint(position);

        return GetPan(pos.x);
    }

    public static float GetVolume(Vector3 position, Camera camera)
    {
        Vector3 pos = camera.WorldToScreenPoint(position);

        // 0 at the screen centre, 1 at either edge, and above 1 off screen.
        var dist = Mathf.Abs(pos.x / Screen.width - 0.5f) / 0.5f;

        // Lerp clamps its factor, so anything on screen gets 1. A dist of 2 gives 0.5, and a dist
        // of 3 (1.5 screen widths from the centre) gives 0.
        return Mathf.Lerp(1f, 0f, (dist - 1f) / 2f); //Nach Gefühl, hardcode
    }

    #endregion
}
