/*
 * Event delegate signature taking a sender and ValidationEventArgs.
 */
using UnityEngine;

namespace Newtonsoft.Json.Schema
{
	public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
