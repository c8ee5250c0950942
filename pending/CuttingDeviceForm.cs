// Compile-only placeholder for OBSCURAS.Forms.CuttingDeviceForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class CuttingDeviceForm : BaseForm
    {
        internal static CuttingDeviceForm GetCutDeviceFormInstance => new CuttingDeviceForm();
        public static bool IsOpend() => false;
        public static void ReleaseFormInstance() { }
    }
}
