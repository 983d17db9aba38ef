/*
 * Delegate invoking on a T target with params arguments and returning TResult.
 */
using UnityEngine;

namespace Newtonsoft.Json.Utilities
{
	internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
