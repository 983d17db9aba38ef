/*
 * XML element node that can attach an attribute node and look up a namespace prefix.
 */
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
	internal interface IXmlElement : IXmlNode
	{
		void SetAttributeNode(IXmlNode attribute);

		string GetPrefixOfNamespace(string namespaceURI);
	}
}
