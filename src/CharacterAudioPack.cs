/*
 * Groups a character's audio into seven serializable sections, each of which can load, unload and
 * report the load state of its own sounds. Load, UnLoad and IsLoaded on the asset pass through to
 * the sections in the order they are declared. Each section hands its sound fields to the shared
 * static helpers LoadSound, UnloadSound and IsSoundLoaded. Those helpers walk one sound's Clips
 * array and call Unity's AudioClip loading API clip by clip. The pack stores no load flags of its
 * own and reads the state back from the clips on every query, so after Load a caller learns that
 * the data is ready by polling IsLoaded.
 */
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// CreateAssetMenu lets this asset be created from the editor's Create menu. The section fields
/// below are filled in the inspector, where Space and Header only change the layout.
/// </summary>
[CreateAssetMenu]
public class CharacterAudioPack : ScriptableObject, CharacterAudioPack.ILoadableSoundPack
{
    [Space]
    public Locomotion locomotion;
    [Space]
    public Idle idle;
    public Entrance entrance;
    [Space]
    public PlateServing plateServing;
    [Space]
    public Tasting tasting;
    [Space]
    public Exiting exiting;
    [Space]
    public HandImpacts handImpacts;

    /// <summary>
    /// Requests the sample data of every clip in the sound. A null sound is skipped, so a slot with
    /// no sound assigned costs nothing. For clips imported to load in the background, this can
    /// return before the data is ready, which is why readiness is checked separately through
    /// IsSoundLoaded.
    /// </summary>
    public static void LoadSound(SABase sound)
    {
        if (sound == null)
            return;

        for (int i = 0; i < sound.Clips.Length; i++)
        {
            sound.Clips[i].LoadAudioData();
        }
    }

    /// <summary>
    /// Mirror of LoadSound: frees the sample data of each clip and skips a null sound. The clip
    /// references stay in the sound, so a later LoadSound can bring the same data back.
    /// </summary>
    public static void UnloadSound(SABase sound)
    {
        if (sound == null)
            return;

        for (int i = 0; i < sound.Clips.Length; i++)
        {
            sound.Clips[i].UnloadAudioData();
        }
    }

    /// <summary>
    /// True only when every clip reports AudioDataLoadState.Loaded. The loop stops at the first
    /// clip that is Unloaded, Loading or Failed. A null sound counts as loaded so empty slots never
    /// block readiness, and a sound with zero clips also returns true. Example: two clips in states
    /// Loaded and Loading give false on the second pass of the loop.
    /// </summary>
    public static bool IsSoundLoaded(SABase sound)
    {
        if (sound == null)
            return true;

        for (int i = 0; i < sound.Clips.Length; i++)
        {
            var state = sound.Clips[i].loadState;
            // A clip in the Failed state keeps this false on every later poll, because nothing
            // here retries the load.
            if (state != AudioDataLoadState.Loaded)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Requests loading for all seven sections in declaration order. Whether the data is ready when
    /// this returns depends on each clip's import settings, so IsLoaded is the reliable check
    /// afterwards.
    /// </summary>
    public void Load()
    {
        locomotion.Load();
        idle.Load();
        entrance.Load();
        plateServing.Load();
        tasting.Load();
        exiting.Load();
        handImpacts.Load();
    }

    /// <summary>
    /// Releases the sections in the same order that Load used. Calling it on sounds that were never
    /// loaded just passes the unload request on to each clip.
    /// </summary>
    public void UnLoad()
    {
        locomotion.UnLoad();
        idle.UnLoad();
        entrance.UnLoad();
        plateServing.UnLoad();
        tasting.UnLoad();
        exiting.UnLoad();
        handImpacts.UnLoad();
    }

    public bool IsLoaded()
    {
        // The section checks are joined with &&, so evaluation stops at the first section that is
        // not ready, and the later sections are not queried on that call. The answer depends on
        // which sounds each section's own IsLoaded chooses to check.
        var isLoaded =
        locomotion.IsLoaded() &&
        idle.IsLoaded() &&
        entrance.IsLoaded() &&
        plateServing.IsLoaded() &&
        tasting.IsLoaded() &&
        exiting.IsLoaded() &&
        handImpacts.IsLoaded()
        ;
        
        return isLoaded;
    }

    /// <summary>
    /// Serializable lets Unity show and save this section as a nested block of the asset. It holds
    /// a single walking loop.
    /// </summary>
    [System.Serializable]
    public class Locomotion : ILoadableSoundPack
    {
        public SALoop walkingLoop;

        public void Load()
        {
            LoadSound(walkingLoop);
        }
        public void UnLoad()
        {
            UnloadSound(walkingLoop);
        }

        public bool IsLoaded()
        {
            var result = IsSoundLoaded(walkingLoop);
            return result;
        }
    }

    /// <summary>
    /// Idle loop, the idle-break effects and the phone effects, which are requested and released
    /// together by Load and UnLoad.
    /// </summary>
    [System.Serializable]
    public class Idle : ILoadableSoundPack
    {
        public SALoop idleLoop;
        public SAEffect idleBreakEffect;
        public SAEffect idleBreakSecondaryEffect;
        [Space]
        public SAEffect phoneFX;
        public SAEffect phonePhotoFX;

        public void Load()
        {
            LoadSound(idleLoop);
            LoadSound(idleBreakEffect);
            LoadSound(idleBreakSecondaryEffect);
            LoadSound(phoneFX);
            LoadSound(phonePhotoFX);
        }

        public void UnLoad()
        {
            UnloadSound(idleLoop);
            UnloadSound(idleBreakEffect);
            UnloadSound(idleBreakSecondaryEffect);
            UnloadSound(phoneFX);
            UnloadSound(phonePhotoFX);
        }

        public bool IsLoaded()
        {
            var result =
                    IsSoundLoaded(idleLoop) &&
                    IsSoundLoaded(idleBreakEffect);

            return result;
        }
    }

    /// <summary>
    /// Greeting and sit-down sounds. IsLoaded here checks the same three fields that Load requests.
    /// </summary>
    [System.Serializable]
    public class Entrance : ILoadableSoundPack
    {
        public SAEffect greeting;
        public SAEffect sitDown;
        public SAEffect sitDownFX;

        public void Load()
        {
            LoadSound(greeting);
            LoadSound(sitDown);
            LoadSound(sitDownFX);
        }

        public void UnLoad()
        {
            UnloadSound(greeting);
            UnloadSound(sitDown);
            UnloadSound(sitDownFX);
        }

        public bool IsLoaded()
        {
            return
                IsSoundLoaded(greeting) &&
                IsSoundLoaded(sitDown) &&
                IsSoundLoaded(sitDownFX);
        }
    }

    /// <summary>
    /// Plate-arrival reactions, each paired as a voice field and an FX field, plus leaving, eating
    /// and poking sounds. Field names are used exactly as the inspector saves them, so renaming one
    /// would drop its assigned value from existing assets.
    /// </summary>
    [System.Serializable]
    public class PlateServing : ILoadableSoundPack
    {
        [Header("Plate reactions")]
        public SAEffect plateEnter;
        public SAEffect plateEnterFX;
        [Space]
        public SAEffect plateEnterEmpty;
        public SAEffect plateEnterEmptyFX;
        [Space]
        public SAEffect plateEnterHappy;
        public SAEffect plateEnterHappyFX;
        [Space]
        public SAEffect plateEnterUnsure;
        public SAEffect plateEnterUnsureFX;
        [Space]
        public SAEffect plateEnterIndifirent;
        public SAEffect plateEnterIndifirenFX;
        [Space]
        public SAEffect leaving;
        public SAEffect leavingFX;
        [Space]
        public SAEffect pickUpFood;
        public SAEffect pickUpFoodFX;
        [Space]
        public SAEffect putChopstickDown;
        public SAEffect putChopstickDownFX;
        [Space]
        public SAEffect poke;
        public SAEffect pokeEating;

        public void Load()
        {
            LoadSound(plateEnter);
            LoadSound(plateEnterFX);
            LoadSound(plateEnterEmpty);
            LoadSound(plateEnterEmptyFX);
            LoadSound(plateEnterHappy);
            LoadSound(plateEnterHappyFX);
            LoadSound(plateEnterUnsure);
            LoadSound(plateEnterUnsureFX);
            LoadSound(plateEnterIndifirent);
            LoadSound(plateEnterIndifirenFX);
            LoadSound(leaving);
            LoadSound(leavingFX);
            LoadSound(pickUpFood);
            LoadSound(pickUpFoodFX);
            LoadSound(putChopstickDown);
            LoadSound(putChopstickDownFX);
            LoadSound(poke);
            LoadSound(pokeEating);
        }

        public void UnLoad()
        {
            UnloadSound(plateEnter);
            UnloadSound(plateEnterFX);
            UnloadSound(plateEnterEmpty);
            UnloadSound(plateEnterEmptyFX);
            UnloadSound(plateEnterHappy);
            UnloadSound(plateEnterHappyFX);
            UnloadSound(plateEnterUnsure);
            UnloadSound(plateEnterUnsureFX);
            UnloadSound(plateEnterIndifirent);
            UnloadSound(plateEnterIndifirenFX);
            UnloadSound(leaving);
            UnloadSound(leavingFX);
            UnloadSound(pickUpFood);
            UnloadSound(pickUpFoodFX);
            UnloadSound(putChopstickDown);
            UnloadSound(putChopstickDownFX);
            UnloadSound(poke);
            UnloadSound(pokeEating);
        }

        public bool IsLoaded()
        {
            // The chain short-circuits: the first sound that is not ready ends the check without
            // querying the rest.
            return
                IsSoundLoaded(plateEnter) &&
                IsSoundLoaded(plateEnterFX) &&
                IsSoundLoaded(plateEnterEmpty) &&
                IsSoundLoaded(plateEnterEmptyFX) &&
                IsSoundLoaded(plateEnterHappy) &&
                IsSoundLoaded(plateEnterHappyFX) &&
                IsSoundLoaded(plateEnterUnsure) &&
                IsSoundLoaded(plateEnterUnsureFX) &&
                IsSoundLoaded(plateEnterIndifirent) &&
                IsSoundLoaded(plateEnterIndifirenFX) &&
                IsSoundLoaded(plateEnterEmpty) &&
                IsSoundLoaded(leaving) &&
                IsSoundLoaded(leavingFX) &&
                IsSoundLoaded(pickUpFood) &&
                IsSoundLoaded(pickUpFoodFX) &&
                IsSoundLoaded(putChopstickDown) &&
                IsSoundLoaded(putChopstickDownFX) &&
                IsSoundLoaded(poke) &&
                IsSoundLoaded(pokeEating);
        }
    }

    /// <summary>
    /// Taste reactions, split by Header into normal, physical and other groups. Load and UnLoad
    /// cover all sixteen fields.
    /// </summary>
    [System.Serializable]
    public class Tasting : ILoadableSoundPack
    {
        [Header("Normal reactions")]
        public SAEffect loveReaction;
        public SAEffect loveReactionFX;
        [Space]
        public SAEffect likeReaction;
        public SAEffect likeReactionFX;
        [Space]
        public SAEffect likeReactionSecondary;
        public SAEffect likeReactionSecondaryFX;
        [Space]
        public SAEffect dislikeReaction;
        public SAEffect dislikeReactionFX;
        [Space]
        public SAEffect dislikeReactionSecondary;
        public SAEffect dislikeReactionSecondaryFX;
        [Space]
        public SAEffect hateReaction;
        public SAEffect hateReactionFX;
        [Header("Physical Reactions")]
        public SAEffect spicyReaction;
        public SAEffect spicyReactionFX;
        [Header("Other")]
        public SALoop chewingLoop;
        public SAEffect swallow;

        public void Load()
        {
            LoadSound(loveReaction);
            LoadSound(loveReactionFX);
            LoadSound(likeReaction);
            LoadSound(likeReactionFX);
            LoadSound(likeReactionSecondary);
            LoadSound(likeReactionSecondaryFX);
            LoadSound(dislikeReaction);
            LoadSound(dislikeReactionFX);
            LoadSound(dislikeReactionSecondary);
            LoadSound(dislikeReactionSecondaryFX);
            LoadSound(hateReaction);
            LoadSound(hateReactionFX);
            LoadSound(spicyReaction);
            LoadSound(spicyReactionFX);
            LoadSound(chewingLoop);
            LoadSound(swallow);
        }

        public void UnLoad()
        {
            UnloadSound(loveReaction);
            UnloadSound(loveReactionFX);
            UnloadSound(likeReaction);
            UnloadSound(likeReactionFX);
            UnloadSound(likeReactionSecondary);
            UnloadSound(likeReactionSecondaryFX);
            UnloadSound(dislikeReaction);
            UnloadSound(dislikeReactionFX);
            UnloadSound(dislikeReactionSecondary);
            UnloadSound(dislikeReactionSecondaryFX);
            UnloadSound(hateReaction);
            UnloadSound(hateReactionFX);
            UnloadSound(spicyReaction);
            UnloadSound(spicyReactionFX);
            UnloadSound(chewingLoop);
            UnloadSound(swallow);
        }

        public bool IsLoaded()
        {
            var result =
                IsSoundLoaded(loveReaction) &&
                IsSoundLoaded(loveReactionFX) &&
                IsSoundLoaded(likeReaction) &&
                IsSoundLoaded(likeReactionFX) &&
                IsSoundLoaded(dislikeReaction) &&
                IsSoundLoaded(dislikeReactionFX) &&
                IsSoundLoaded(hateReaction) &&
                IsSoundLoaded(hateReactionFX) &&
                IsSoundLoaded(spicyReaction) &&
                IsSoundLoaded(spicyReactionFX) &&
                IsSoundLoaded(chewingLoop) &&
                IsSoundLoaded(swallow);

            return result;
        }
    }

    /// <summary>
    /// A single farewell effect, stored in a field named godbye.
    /// </summary>
    [System.Serializable]
    public class Exiting : ILoadableSoundPack
    {
        public SAEffect godbye;

        public void Load()
        {
            LoadSound(godbye);
        }

        public void UnLoad()
        {
            UnloadSound(godbye);
        }

        public bool IsLoaded()
        {
            var result = IsSoundLoaded(godbye);
            return result;
        }
    }

    /// <summary>
    /// Four table and clap effects. IsLoaded checks all four of the fields that Load requests.
    /// </summary>
    [System.Serializable]
    public class HandImpacts : ILoadableSoundPack
    {
        public SAEffect handOnTable;
        public SAEffect fingerOnTable;
        public SAEffect handClapMuffled;
        public SAEffect handClapSmall;

        public void Load()
        {
            LoadSound(handOnTable);
            LoadSound(fingerOnTable);
            LoadSound(handClapMuffled);
            LoadSound(handClapSmall);
        }

        public void UnLoad()
        {
            UnloadSound(handOnTable);
            UnloadSound(fingerOnTable);
            UnloadSound(handClapMuffled);
            UnloadSound(handClapSmall);
        }

        public bool IsLoaded()
        {
            var result =
                IsSoundLoaded(handOnTable) &&
                IsSoundLoaded(fingerOnTable) &&
                IsSoundLoaded(handClapMuffled) &&
                IsSoundLoaded(handClapSmall);
            return result;
        }
    }
    

    /// <summary>
    /// Contract shared by the asset and each of its sections: Load requests clip data, UnLoad frees
    /// it, and IsLoaded reports readiness. The implementations here keep no flags and read the
    /// state from the clips, so these calls can be repeated or made in any order without getting
    /// out of step.
    /// </summary>
    public interface ILoadableSoundPack
    {
        void Load();
        void UnLoad();
        bool IsLoaded();
    }
}
