/*
 * How a schema without an ID is named; None is 0 and the default.
 */
using UnityEngine;

namespace Newtonsoft.Json.Schema
{
	public enum UndefinedSchemaIdHandling
	{
		None,
		UseTypeName,
		UseAssemblyQualifiedName
	}
}
