/*
 * Flags where All (3) equals Objects (1) combined with Arrays (2), and None is 0.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	[System.Flags]
	public enum PreserveReferencesHandling
	{
		None,
		Objects,
		Arrays,
		All
	}
}
