/*
 * Flags where All (3) equals Objects (1) combined with Arrays (2); Auto (4) is a separate bit.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	[System.Flags]
	public enum TypeNameHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		Auto = 4,
		All = 3
	}
}
