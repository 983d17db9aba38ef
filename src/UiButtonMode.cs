/*
 * UI button modes; None is 0, then In, Out, Remove, Appear.
 */
using UnityEngine;

public enum UiButtonMode
{
	None,
	In,
	Out,
	Remove,
	Appear
}
