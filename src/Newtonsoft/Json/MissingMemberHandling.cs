/*
 * Missing JSON member handling; Ignore is 0 and the default, Error the alternative.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum MissingMemberHandling
	{
		Ignore,
		Error
	}
}
