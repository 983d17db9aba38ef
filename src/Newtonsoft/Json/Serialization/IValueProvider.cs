/*
 * Reads or writes a value on a given target object.
 */
using UnityEngine;

namespace Newtonsoft.Json.Serialization
{
	public interface IValueProvider
	{
		void SetValue(object target, object value);
		object GetValue(object target);
	}
}
