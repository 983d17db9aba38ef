/*
 * Five collection change kinds; Add is 0 and the default.
 */
using UnityEngine;

namespace Newtonsoft.Json.ObservableSupport
{
	public enum NotifyCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Move,
		Reset
	}
}
