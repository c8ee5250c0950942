// Compile-only placeholder for OBSCURAS.Controllers.ObserverCutDeviceVersion (issue 6). Dropped at merge.
using System;

namespace OBSCURAS.Controllers
{
    public class ObserverCutDeviceVersion : IObservable<TermDeviceVersion>
    {
        private static ObserverCutDeviceVersion _instance = new ObserverCutDeviceVersion();
        internal static ObserverCutDeviceVersion GetOvserverCutDeviceVersionInstance() => _instance;
        public void SendStop() { }
        public IDisposable Subscribe(IObserver<TermDeviceVersion> observer) => null;
    }
}
