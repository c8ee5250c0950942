// Placeholder (compile-only) for Controllers.ObserverCutDeviceVersion of issue 6; dropped at merge.
namespace OBSCURAS.Controllers
{
    public class ObserverCutDeviceVersion
    {
        private static ObserverCutDeviceVersion _instance = new ObserverCutDeviceVersion();
        public static ObserverCutDeviceVersion GetOvserverCutDeviceVersionInstance() => _instance;
        public void SendStop() { }
    }
}
