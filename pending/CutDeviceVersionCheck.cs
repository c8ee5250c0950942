// Compile-only placeholder for src/Controllers/CutDeviceVersionCheck.cs (CutDeviceVersionCheck, TermDeviceVersion; brought into the build by issue 6). Dropped at merge.
namespace OBSCURAS.Controllers
{
    public class CutDeviceVersionCheck
    {
        public static void CheckVersion() { }
    }
    public class TermDeviceVersion
    {
        public bool IsQuitApplication { get; set; }
    }
}
