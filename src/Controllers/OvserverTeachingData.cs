/*
 * Shared notifier for TeachingData, created on the first GetOvserverTeachingDataInstance call;
 * later calls return the same instance, so all subscribers share one list.
 */
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class OvserverTeachingData :ObserverBase<TeachingData>
    {
        private static OvserverTeachingData _OvserverTeachingData;
        internal static OvserverTeachingData GetOvserverTeachingDataInstance()
        {
            if (_OvserverTeachingData == null)
            {
                _OvserverTeachingData = new OvserverTeachingData();
            }
            return _OvserverTeachingData;
        }
    }
}
