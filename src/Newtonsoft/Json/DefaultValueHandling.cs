/*
 * Flags where IgnoreAndPopulate (3) equals Ignore (1) combined with Populate (2), and Include is
 * 0.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	[System.Flags]
	public enum DefaultValueHandling
	{
		Include,
		Ignore,
		Populate,
		IgnoreAndPopulate
	}
}
