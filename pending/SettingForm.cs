// Compile-only placeholder for OBSCURAS.Forms.SettingForm (issue 8). Dropped at merge.
namespace OBSCURAS.Forms
{
    public class SettingForm : BaseForm
    {
        internal static SettingForm GetSettingFormInstance() => new SettingForm();

        public static void ReleaseFormInstance() { }
    }
}
