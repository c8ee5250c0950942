using System;
using System.Collections.Generic;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class ObserverCutDeviceVersion :IObservable<TermDeviceVersion>
    {
        /// <summary>
        /// The list is handed to each Unsubscriber, so disposing one removes the observer from this
        /// same list.
        /// </summary>
        private List<IObserver<TermDeviceVersion>> m_observers = new List<IObserver<TermDeviceVersion>>();
        private class Unsubscriber : IDisposable
        {
            private List<IObserver<TermDeviceVersion>> m_observers;
            private IObserver<TermDeviceVersion> m_observer;
            public Unsubscriber(List<IObserver<TermDeviceVersion>> observers,
                          IObserver<TermDeviceVersion> observer)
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
        private static ObserverCutDeviceVersion _ObserverCutDeviceVersion;
        /// <summary>
        /// Lazily created single instance that all callers share.
        /// </summary>
        internal static ObserverCutDeviceVersion GetOvserverCutDeviceVersionInstance()
        {
            if (_ObserverCutDeviceVersion == null)
            {
                _ObserverCutDeviceVersion = new ObserverCutDeviceVersion();
            }
            return _ObserverCutDeviceVersion;
        }

        public void SendStop()
        {
            foreach (var observer in m_observers)
            {
                // The stop notice is an OnError with a null exception, so observers must accept
                // null.
                observer.OnError(null);
            }
        }
        public IDisposable Subscribe(IObserver<TermDeviceVersion> observer)
        {
            // A repeat subscription is not added twice, but each call returns its own
            // Unsubscriber, and disposing any one of them removes the observer.
            if (!m_observers.Contains(observer))
                m_observers.Add(observer);

            return new Unsubscriber(this.m_observers, observer);
        }
    }
}
