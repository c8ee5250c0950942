/*
 * Shared notifier that sends TermDeviceVersion values to its subscribers; it is created on the
 * first GetOvserverCutDeviceVersionInstance call and reused after that.
 */
namespace OBSCURAS.Controllers
{
    public class ObserverCutDeviceVersion :ObserverBase<TermDeviceVersion>
    {
        private static ObserverCutDeviceVersion _ObserverCutDeviceVersion;
        internal static ObserverCutDeviceVersion GetOvserverCutDeviceVersionInstance()
        {
            if (_ObserverCutDeviceVersion == null)
            {
                _ObserverCutDeviceVersion = new ObserverCutDeviceVersion();
            }
            return _ObserverCutDeviceVersion;
        }
    }
}
