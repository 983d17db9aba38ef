/*
 * Exposes the metadata class Type linked to an attribute.
 */
using UnityEngine;
using System;

namespace Newtonsoft.Json.Serialization
{
	internal interface IMetadataTypeAttribute
	{
		Type MetadataClassType
		{
			get;
		}
	}
}
