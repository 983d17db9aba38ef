/*
 * Event delegate signature taking a sender and PropertyChangingEventArgs.
 */
using Newtonsoft.Json.ObservableSupport;
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
