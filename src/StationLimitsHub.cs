/*
 * Asset holding a per-station-type cap on scene food count and area coverage, plus general limits
 * on tray food, visible foods per plate, minimum food areas and cuts per food.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class StationLimitsHub : ScriptableObject {
	[Serializable]
	public class StationLimit {
		public StationType station;
		/// <summary>
		/// Both limits default to -1, like Station's scene limits.
		/// </summary>
		public float maxSceneFoodAreaCoverage = -1;
		public int maxSceneFoodCount = -1;
	}

	[Header("Station limits")]
	public StationLimit[] stationLimits;

	[Header("General")]
	public int maxTrayFoodCount = 100;
	public int maxVisibleFoodsPerPlate = 20;
	
	[Header("WARNING!!!!! Full screen area coverage")]
	public float fullScreenAreaCoverage = 2f;

	[Header("Minimum food area")]
	public float minFoodArea = 0.1f;
	public float minFoodMeshArea = 0.01f;
	public float minFoodColliderSqrArea = 0.05f;
	public int maxCutsPerFood = 10;
}
