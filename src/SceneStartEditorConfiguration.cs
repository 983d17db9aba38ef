/*
 * Editor asset that sets how a scene starts: the station, food mode, starting food items and where
 * food spawns. Overriders can swap that spawn type for chosen stations.
 */
using System.Xml.Serialization;
using UnityEngine;

[CreateAssetMenu]
public class SceneStartEditorConfiguration : ScriptableObject 
{
    [Header("Station")]
    public StationType startingStation;

    [Header("Settings")]
	public FoodModeType foodModeType;
    public StartingFoodItems[] startingFoodItems;

    [Header("Configuration overriders")]
    public SpawnTypeConfigurationOverrider[] overriders;

    [Header("Food items")]
    public SpawnType spawnFoodItems = SpawnType.Table;


    /// <summary>
    /// Returns the first overrider whose station mask holds startingStation and whose spawnType
    /// equals spawnFoodItems. For example, with spawnFoodItems Table and a matching Table
    /// overrider, its overridenSpawnType is returned. With no match or no overriders,
    /// spawnFoodItems is returned unchanged.
    /// </summary>
    public SpawnType GetCorrectedSpawnType()
    {
        for (int i = 0; i < overriders.Length; i++)
        {
            SpawnTypeConfigurationOverrider item = overriders[i];
            if (EnumMaskAttribute.EnumInMaskedAttribute((int)startingStation, item.stationTypes) && item.spawnType == spawnFoodItems)
            {
                return item.overridenSpawnType;
            }
        }
        return spawnFoodItems;
    }

    [System.Serializable]
    public class StartingFoodItems
    {
        public FoodBlueprint foodBlueprint;

        [Header("Roll options")]
        public RollConfiguration rollConfiguration;
        public float startingSize = 0.1f;
    }

    [System.Serializable]
    public class SpawnTypeConfigurationOverrider 
	{
        [Header("Base values")]
        [EnumMask(typeof(StationType))]
        public int stationTypes;
        public SpawnType spawnType;

        [Header("Override values")]
        public SpawnType overridenSpawnType;
    }
}
