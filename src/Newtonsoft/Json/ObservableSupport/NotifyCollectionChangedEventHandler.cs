/*
 * Event delegate signature taking a sender and NotifyCollectionChangedEventArgs.
 */
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
