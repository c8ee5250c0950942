// Placeholder (compile-only) for CutDeviceSettingsFactory of issue 4 (src/SetteingFactory); dropped at merge.
using OBSCURAS.Json;

namespace OBSCURAS.SetteingFactory
{
    public class CutDeviceSettingsFactory
    {
        public static CutDevice GetCutDevice() => null;
    }
}
