/*
 * Adds a read-only Version and settable Encoding and Standalone strings to an XML node.
 */
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
	internal interface IXmlDeclaration : IXmlNode
	{
		string Version
		{
			get;
		}

		string Encoding
		{
			get;
			set;
		}

		string Standalone
		{
			get;
			set;
		}
	}
}
