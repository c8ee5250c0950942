// Compile-only placeholder for OBSCURAS.SetteingFactory.CutDeviceSettingsFactory (issue 4). Dropped at merge.
namespace OBSCURAS.SetteingFactory
{
    public class CutDeviceSettingsFactory
    {
        public static OBSCURAS.Json.CutDevice GetCutDevice() => null;
    }
}
