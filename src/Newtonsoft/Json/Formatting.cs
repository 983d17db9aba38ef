/*
 * JSON output formatting; None (0) is the default, Indented the alternative.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum Formatting
	{
		None,
		Indented
	}
}
