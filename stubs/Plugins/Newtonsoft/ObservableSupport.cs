// Stand-ins for the old Json.NET port's ObservableSupport event arguments, which the current package no longer has.
using System;

namespace Newtonsoft.Json.ObservableSupport
{
    public class AddingNewEventArgs : EventArgs {}

    public class NotifyCollectionChangedEventArgs : EventArgs {}

    public class PropertyChangingEventArgs : EventArgs {}
}
