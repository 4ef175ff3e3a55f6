/*
 * Removes one observer from a shared observer list when disposed. The list is held by reference,
 * and a null observer or a repeated Dispose changes nothing.
 */
using System;
using System.Collections.Generic;

namespace Selmenex.Commons.Util
{
	class Unsubscriber<T> : IDisposable
	{
		private List<IObserver<T>> _observers;
		private IObserver<T> _observer;

		public Unsubscriber(List<IObserver<T>> observers, IObserver<T> observer)
		{
			_observers = observers;
			_observer = observer;
		}

	    public void Dispose()
	    {
		    if (_observer != null)
		    {
			    _observers.Remove(_observer);
		    }
	    }
    }
}
