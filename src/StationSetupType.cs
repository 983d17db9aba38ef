/*
 * Station setup kinds; None is 0, then SubStation and MainStation.
 */
using UnityEngine;

public enum StationSetupType
{
	None,
	SubStation,
	MainStation
}
