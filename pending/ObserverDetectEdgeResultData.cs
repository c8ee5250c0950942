// Compile-only placeholder for src/Controllers/ObserverDetectEdgeResultData.cs (brought into the build by issue 6). Dropped at merge.
using System;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class ObserverDetectEdgeResultData : IObservable<DetectEdgeResultSource>
    {
        private static ObserverDetectEdgeResultData _instance = new ObserverDetectEdgeResultData();
        internal static ObserverDetectEdgeResultData GetObserverDetectResultInstance() => _instance;
        public IDisposable Subscribe(IObserver<DetectEdgeResultSource> observer) => null;
    }
}
