/*
 * Reference loop handling; Error is 0, so it is the default.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum ReferenceLoopHandling
	{
		Error,
		Ignore,
		Serialize
	}
}
