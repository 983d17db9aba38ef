/*
 * Member opt-in or opt-out for serialization; OptOut is 0 and the default.
 */
using UnityEngine;

namespace Newtonsoft.Json
{
	public enum MemberSerialization
	{
		OptOut,
		OptIn
	}
}
