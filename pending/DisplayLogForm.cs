// Compile-only placeholder for OBSCURAS.Forms.DisplayLogForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class DisplayLogForm : BaseForm
    {
        internal static DisplayLogForm GetDisplayLogFormInstance() => new DisplayLogForm();

        public static void ReleaseFormInstance() { }
    }
}
