/*
 * Non-generic list that also exposes the list it wraps as an object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedList : IEnumerable, ICollection, IList
	{
		object UnderlyingList
		{
			get;
		}
	}
}
