// Compile-only placeholder for OBSCURAS.Forms.CameraDeviceForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class CameraDeviceForm : BaseForm
    {
        internal static CameraDeviceForm GetCameraDeviceFormInstance => new CameraDeviceForm();

        public static void ReleaseFormInstance() { }
    }
}
