/*
 * Parameterless delegate that returns an object.
 */
using UnityEngine;

namespace Newtonsoft.Json.Utilities
{
	public delegate object D1();
}
