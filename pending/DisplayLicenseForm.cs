// Compile-only placeholder for OBSCURAS.Forms.DisplayLicenseForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class DisplayLicenseForm : BaseForm
    {


        public static void ReleaseFormInstance() { }
    }
}
