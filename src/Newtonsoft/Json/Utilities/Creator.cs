/*
 * Internal parameterless factory delegate returning a T.
 */
using UnityEngine;

namespace Newtonsoft.Json.Utilities
{
	internal delegate T Creator<T>();
}
