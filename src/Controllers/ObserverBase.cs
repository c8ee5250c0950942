using System;
using System.Collections.Generic;

namespace OBSCURAS.Controllers
{
    /// <summary>
    /// Notices of one kind of data to the subscribed observers; each observer class keeps one
    /// shared instance of it.
    /// </summary>
    public class ObserverBase<T> :IObservable<T>
    {
        /// <summary>
        /// The list is handed to each Unsubscriber, so disposing one removes the observer from this
        /// same list.
        /// </summary>
        private List<IObserver<T>> m_observers = new List<IObserver<T>>();
        private class Unsubscriber : IDisposable
        {
            private List<IObserver<T>> m_observers;
            private IObserver<T> m_observer;
            public Unsubscriber(List<IObserver<T>> observers,
                          IObserver<T> observer)
            {
                this.m_observers = observers;
                this.m_observer = observer;
            }
            public void Dispose()
            {
                if (this.m_observers != null)
                    this.m_observers.Remove(m_observer);
            }
        }
        public void SendNotice(T data)
        {
            // An observer must not dispose its subscription inside OnNext, since the list is being
            // enumerated here.
            foreach (var observer in m_observers)
            {
                observer.OnNext(data);
            }
        }
        public void SendStop()
        {
            // A copy is enumerated, since a stop may end in the subscription being disposed (the
            // application exit disposes them all).
            foreach (var observer in m_observers.ToArray())
            {
                // The stop notice is an OnError with a null exception, so observers must accept
                // null.
                observer.OnError(null);
            }
        }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            // A repeat subscription is not added twice, but each call returns its own
            // Unsubscriber, and disposing any one of them removes the observer.
            if (!m_observers.Contains(observer))
                m_observers.Add(observer);

            return new Unsubscriber(this.m_observers, observer);
        }
    }
}
