// Compile-only placeholder for OBSCURAS.Forms.CameraSettingForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class CameraSettingForm : BaseForm
    {
        internal static CameraSettingForm GetCameraSettingFormInstance => new CameraSettingForm();
        public static bool IsOpend() => false;
        public static void ReleaseFormInstance() { }
    }
}
