// Compile-only placeholder for OBSCURAS.Forms.VersionForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class VersionForm : BaseForm
    {
        internal static VersionForm GetVersionFormInstance() => new VersionForm();

        public static void ReleaseFormInstance() { }
    }
}
