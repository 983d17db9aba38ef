/*
 * Tray plate kinds; None is 0 and the default.
 */
using UnityEngine;

public enum TrayPlateType
{
	None,
	Normal,
	Temporal,
	TrashCan,
	Garnish,
	Topper,
	Condiment
}
