/*
 * Null value handling; Include is 0 and the default, Ignore the alternative.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum NullValueHandling
	{
		Include,
		Ignore
	}
}
