/*
 * Touch phases Press, Hold and Release; Press is 0 and the default.
 */
using UnityEngine;

public enum STTouchState
{
	Press,
	Hold,
	Release
}
