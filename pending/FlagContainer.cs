// Compile-only placeholder for src/Controllers/FlagContainer.cs (brought into the build by issue 6). Dropped at merge.
namespace OBSCURAS.Controllers
{
    public static class FlagContainer
    {
        public static bool IsGrabError { get; set; } = false;
        public static bool IsCameraSettingClosing { get; set; } = false;
    }
}
