/*
 * Other game code reports events through these static methods, and the tables and fields here
 * accumulate them. The ShapingType and PlayerActions tables are pre-filled with every enum value
 * by NewTable. The other dictionaries start empty and gain a key the first time Count sees it.
 * Station time relies on one shared enter timestamp, so each OnStationEnter must be matched by an
 * OnStationExit before the next enter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Usage counters for the play session. Everything is kept in memory; nothing is sent anywhere.
/// </summary>
public static class Tracking
{
    public enum ShapingType
    {
        Ricer,
        Shaper,
        Sizer,
        Twister,
        Extruder,
        Unique,
        Maki
    }

    public enum PlayerActions
    {
        IngredientPosition,
        IngredientRotation,
        PlateRotation
    }

    /// <summary>
    /// Pre-filled with 0 for every ShapingType, so indexing it never throws a missing-key error.
    /// </summary>
    public static Dictionary<ShapingType, int> TrackedShapingMachine = NewTable<ShapingType, int>(0);
    /// <summary>
    /// "No" until the player has done the action, then "Yes".
    /// </summary>
    public static Dictionary<PlayerActions, string> TrackedPlayerActions = NewTable<PlayerActions, string>("No");
    /// <summary>
    /// Plates sent, by presentation plate index. Sized by nrOfPresentationPlates.
    /// </summary>
    public static int[] TrackedPlates = new int[0];

    public static int ingredientsCuts;
    public static int stickers;
    public static int photosTaken;
    public static bool condimentsView;

    /// <summary>
    /// Empty until counted, so read a key that may never have been counted with TryGetValue.
    /// </summary>
    public static Dictionary<StationType, int> StationVisits = new Dictionary<StationType, int>();
    public static Dictionary<StationType, float> StationTime = new Dictionary<StationType, float>();
    public static Dictionary<FoodType, int> FoodTypeUsage = new Dictionary<FoodType, int>();
    public static Dictionary<Condiment.CondimentType, int> CondimentTypeUsage = new Dictionary<Condiment.CondimentType, int>();
    public static Dictionary<CharacterFoodNormalReaction, int> FoodNormalReactions = new Dictionary<CharacterFoodNormalReaction, int>();
    public static Dictionary<CharacterFoodPhysicallReaction, int> FoodPhysicalReactions = new Dictionary<CharacterFoodPhysicallReaction, int>();
    public static Dictionary<CharacterPlateReaction, int> PlateReactions = new Dictionary<CharacterPlateReaction, int>();
    public static float maxFryingLevel;

    /// <summary>
    /// A value of -1 means no station is open, and OnStationExit ignores calls while it holds that
    /// value.
    /// </summary>
    private static float _stationEnterTime = -1f;

    /// <summary>
    /// Setting it resizes TrackedPlates, keeping the counts already made.
    /// </summary>
    public static int nrOfPresentationPlates
    {
        get { return TrackedPlates.Length; }
        // Growing adds zero counts at the end, and shrinking drops the highest indices; a negative
        // value makes Array.Resize throw.
        set { Array.Resize(ref TrackedPlates, value); }
    }

    public static void OnStationEnter(StationType station)
    {
        Count(StationVisits, station);
        // Entering again before exiting overwrites the earlier start time, so the earlier stay is
        // never timed.
        _stationEnterTime = Time.realtimeSinceStartup;
    }

    public static void OnStationExit(StationType station)
    {
        if (_stationEnterTime < 0f)
        {
            return;
        }

        StationTime.TryGetValue(station, out float time);
        // The time is added to whichever station is passed, even if another was entered. Realtime
        // keeps running when timeScale is 0; for example, entering at 10.0 and exiting at 12.5
        // adds 2.5 s.
        StationTime[station] = time + Time.realtimeSinceStartup - _stationEnterTime;
        _stationEnterTime = -1f;
    }

    public static void RegisterFoodTypeUsage(FoodType foodType)
    {
        Count(FoodTypeUsage, foodType);
    }

    public static void RegisterCondimentTypeUsage(Condiment.CondimentType condimentType)
    {
        Count(CondimentTypeUsage, condimentType);
    }

    public static void RegisterFoodReaction(CharacterFoodNormalReaction normalReaction, CharacterFoodPhysicallReaction physicalReaction, CharacterPlateReaction plateReaction)
    {
        Count(FoodNormalReactions, normalReaction);
        Count(FoodPhysicalReactions, physicalReaction);
        Count(PlateReactions, plateReaction);
    }

    public static void TrackFryingLevel(float level)
    {
        // Starts at 0, so only positive levels ever raise it.
        maxFryingLevel = Mathf.Max(maxFryingLevel, level);
    }

    public static void LogPhotoTaken()
    {
        photosTaken++;
    }

    private static void Count<T>(Dictionary<T, int> table, T key)
    {
        // A new key leaves count at 0, so the first call stores 1.
        table.TryGetValue(key, out int count);
        table[key] = count + 1;
    }

    private static Dictionary<T, V> NewTable<T, V>(V initial) where T : Enum
    {
        Dictionary<T, V> table = new Dictionary<T, V>();
        foreach (T key in Enum.GetValues(typeof(T)))
        {
            table[key] = initial;
        }
        return table;
    }
}
