// Compile-only placeholder for OBSCURAS.Forms.DisplayImageForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class DisplayImageForm : BaseForm
    {
        internal static DisplayImageForm GetSDisplayImageFormInstance => new DisplayImageForm();

        public static void ReleaseFormInstance() { }
    }
}
