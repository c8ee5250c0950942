// Placeholder for OBSCURAS.Controllers.OvserverTeachingData (issue 6), the shape of
// ObserverDetectEdgeResultData, enough for the tray test. Dropped at merge.
using System;
using System.Collections.Generic;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class OvserverTeachingData : IObservable<TeachingData>
    {
        private List<IObserver<TeachingData>> m_observers = new List<IObserver<TeachingData>>();
        private static OvserverTeachingData _instance;
        internal static OvserverTeachingData GetOvserverTeachingDataInstance()
        {
            if (_instance == null) _instance = new OvserverTeachingData();
            return _instance;
        }
        public void SendNotice(TeachingData data)
        {
            foreach (var observer in m_observers.ToArray()) observer.OnNext(data);
        }
        public void SendStop()
        {
            foreach (var observer in m_observers.ToArray()) observer.OnError(null);
        }
        public IDisposable Subscribe(IObserver<TeachingData> observer)
        {
            if (!m_observers.Contains(observer)) m_observers.Add(observer);
            return new Unsubscriber(m_observers, observer);
        }
        private class Unsubscriber : IDisposable
        {
            private List<IObserver<TeachingData>> _observers;
            private IObserver<TeachingData> _observer;
            public Unsubscriber(List<IObserver<TeachingData>> observers, IObserver<TeachingData> observer) { _observers = observers; _observer = observer; }
            public void Dispose() { _observers.Remove(_observer); }
        }
    }
}
