/*
 * When an editor button is usable relative to play mode; AlwaysEnabled is the default.
 */
using UnityEngine;

namespace EasyButtons
{
	public enum ButtonMode
	{
		AlwaysEnabled,
		EnabledInPlayMode,
		DisabledInPlayMode
	}
}
