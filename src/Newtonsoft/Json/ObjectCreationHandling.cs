/*
 * Object creation handling during deserialization; Auto is 0 and the default.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum ObjectCreationHandling
	{
		Auto,
		Reuse,
		Replace
	}
}
