/*
 * Provides one shared ObserverDetectEdgeResultData, an observer of DetectEdgeResultSource values
 * whose behavior comes from ObserverBase.
 */
using System;
using System.Collections.Generic;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class ObserverDetectEdgeResultData :ObserverBase<DetectEdgeResultSource>
    {
        private static ObserverDetectEdgeResultData _ObserverDetectEdgeResultData;
        /// <summary>
        /// The first call creates the instance and every later call returns that same object, so
        /// all callers share it.
        /// </summary>
        internal static ObserverDetectEdgeResultData GetObserverDetectResultInstance()
        {
            if (_ObserverDetectEdgeResultData == null)
            {
                _ObserverDetectEdgeResultData = new ObserverDetectEdgeResultData();
            }
            return _ObserverDetectEdgeResultData;
        }
    }
}
