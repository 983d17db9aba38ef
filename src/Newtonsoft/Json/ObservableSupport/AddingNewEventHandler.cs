/*
 * Event delegate signature taking a sender and AddingNewEventArgs.
 */
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
