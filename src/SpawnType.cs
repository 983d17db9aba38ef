/*
 * Spawn location kinds; None is 0, then Table and Tray.
 */
using UnityEngine;

public enum SpawnType
{
	None = 0,
	Table,
	Tray
}
