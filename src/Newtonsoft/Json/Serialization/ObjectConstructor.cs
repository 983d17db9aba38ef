/*
 * Delegate that builds an object from a params argument array.
 */
using UnityEngine;

namespace Newtonsoft.Json.Serialization
{
	public delegate object ObjectConstructor<T>(params object[] args);
}
