using System.Reflection;
using System.IO;
using System.Windows.Forms;
using OBSCURAS.Properties;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    /// <summary>
    /// バージョン情報表示
    /// </summary>
    internal class VersionController
    {
        /// <summary>
        /// バージョン情報表示・データグリッドビュー表示
        /// </summary>
        /// <param name="dgv">データグリッドビュー</param>
        internal void AddVersionInfoValues(DataGridView dgv)
        {
            // Rows.Add with two values needs a grid that already has at least two columns. The
            // version shown comes from Settings.Default.AppVersion, not from the assembly version.
            dgv.Rows.Add("Version", Settings.Default.AppVersion);
            dgv.Rows.Add("Company", AssemblyCompany);
            dgv.Rows.Add("Product", AssemblyTitle);
            dgv.Rows.Add("Copyright", AssemblyCopyright);
        }

        #region アセンブリ属性にアクセスするプロパティ
        private static string AssemblyTitle
        {
            get
            {
                // タイトル属性を取得
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // When there is no title attribute, or its title is empty, this falls back to the
                // assembly file name; for a CodeBase ending in /Tool.exe it gives Tool.
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        private static string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        private static string AssemblyCopyright
        {
            get
            {
                // コピーライト属性を取得
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // Only the first attribute found is used, and without one the row shows an empty
                // string.
                if (attributes.Length > 0)
                {
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
                return "";
            }
        }

        private static string AssemblyCompany
        {
            get
            {
                // カンパニー属性の取得
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;
                }
                return "";
            }
        }
        #endregion
    }
}
