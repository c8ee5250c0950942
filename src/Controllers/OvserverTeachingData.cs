using System;
using System.Collections.Generic;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class OvserverTeachingData :IObservable<TeachingData>
    {
        /// <summary>
        /// The list is handed to each Unsubscriber, so disposing one removes the observer from this
        /// same list.
        /// </summary>
        private List<IObserver<TeachingData>> m_observers = new List<IObserver<TeachingData>>();
        private class Unsubscriber : IDisposable
        {
            private List<IObserver<TeachingData>> m_observers;
            private IObserver<TeachingData> m_observer;
            public Unsubscriber(List<IObserver<TeachingData>> observers,
                          IObserver<TeachingData> observer)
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
        private static OvserverTeachingData _OvserverTeachingData;
        /// <summary>
        /// Lazily created single instance that all callers share.
        /// </summary>
        internal static OvserverTeachingData GetOvserverTeachingDataInstance()
        {
            if (_OvserverTeachingData == null)
            {
                _OvserverTeachingData = new OvserverTeachingData();
            }
            return _OvserverTeachingData;
        }

        public void SendNotice(TeachingData data)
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
            foreach (var observer in m_observers)
            {
                // The stop notice is an OnError with a null exception, so observers must accept
                // null.
                observer.OnError(null);
            }
        }
        public IDisposable Subscribe(IObserver<TeachingData> observer)
        {
            // A repeat subscription is not added twice, but each call returns its own
            // Unsubscriber, and disposing any one of them removes the observer.
            if (!m_observers.Contains(observer))
                m_observers.Add(observer);

            return new Unsubscriber(this.m_observers, observer);
        }
    }
}
