/*
 * Newtonsoft.Json choice of whether a non-public default constructor may be used; Default is 0.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum ConstructorHandling
	{
		Default,
		AllowNonPublicDefaultConstructor
	}
}
