/*
 * Asset listing a box's accessory prefabs and its possible random starting indexes.
 */
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu]
public class PlatingFoodAccessoryList : ScriptableObject
{
    public PlatingFoodAccessory[] accessoryPrefabs;
    public int[] randomStartingIndexes;
}
