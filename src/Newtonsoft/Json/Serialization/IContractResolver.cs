/*
 * Resolver that maps a System.Type to its JsonContract.
 */
using UnityEngine;
using System;

namespace Newtonsoft.Json.Serialization
{
	public interface IContractResolver
	{
		JsonContract ResolveContract(Type type);
	}
}
