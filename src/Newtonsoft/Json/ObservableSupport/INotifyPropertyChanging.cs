/*
 * Exposes a PropertyChanging event using the matching handler delegate.
 */
using Newtonsoft.Json.ObservableSupport;
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public interface INotifyPropertyChanging
	{
		event PropertyChangingEventHandler PropertyChanging;
	}
}
