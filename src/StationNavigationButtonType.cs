/*
 * Station navigation button kinds; None is 0 and the default.
 */
using UnityEngine;

public enum StationNavigationButtonType
{
	None,
	Arrow,
	Fridge,
	ArrowUp
}
