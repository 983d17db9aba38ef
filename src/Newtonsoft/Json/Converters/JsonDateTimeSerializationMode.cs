/*
 * How dates are treated when converting; Local is 0 and the default.
 */
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
	public enum JsonDateTimeSerializationMode
	{
		Local,
		Utc,
		Unspecified,
		RoundtripKind
	}
}
