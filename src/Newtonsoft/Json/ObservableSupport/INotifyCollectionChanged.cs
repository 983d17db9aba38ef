/*
 * Exposes a CollectionChanged event using the matching handler delegate.
 */
using Newtonsoft.Json.ObservableSupport;
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public interface INotifyCollectionChanged
	{
		event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
