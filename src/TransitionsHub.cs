/*
 * Asset of transition colors: fixed colors between the title and the restaurant, and a per-station
 * list with a fallback.
 */
using System.Xml.Serialization;
using UnityEngine;

[CreateAssetMenu]
public class TransitionsHub : ScriptableObject
{
    [Header("Title => Restaurant")]
    public Color toRestaurantFromTitleColor;

    [Header("Restaurant => Title")]
    public Color toTitlefromRestaurantColor;

    [Header("Tools")]
    public Color defaultColor;
    public StationColor[] stationColors;
    
    /// <summary>
    /// Searches in order and returns the first entry for the station, so earlier duplicates win. A
    /// null array or no match gives defaultColor.
    /// </summary>
    public Color GetStationColor(StationType stationType)
    {
        if (stationColors != null)
        {
            for (int i = 0; i < stationColors.Length; i++)
            {
                if (stationColors[i].station == stationType)
                {
                    return stationColors[i].color;
                }
            }
        }
        return defaultColor;
    }


    [System.Serializable]
    public class StationColor
    {
        public StationType station;
        public Color color;
    }
}
