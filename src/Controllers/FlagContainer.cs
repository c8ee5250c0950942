/*
 * Holds two process-wide static flags, both false at start, which any code may read or set without
 * locking.
 */
namespace OBSCURAS.Controllers
{
    /// <summary>
    /// このクラスでは、フラグのクラスを管理します
    /// </summary>
    public static class FlagContainer
    {
        public static bool IsGrabError { get; set; } = false;
        public static bool IsCameraSettingClosing { get; set; } = false;
    }
}
