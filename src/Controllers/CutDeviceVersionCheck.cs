/*
 * Compares the cut device's firmware version, and an application version reported with it, against
 * limits from the settings and the running program's product version, then warns the user, asks
 * them, or stops the program. StringVerToDouble turns each version string into a number, and the
 * comparisons are made on those doubles. CheckVersion reads the public static getFWVersion and
 * getAppVersion, which this class never assigns, so they must hold the received values before it
 * is called. Stopping goes through QuitApplication, which signals the cut-device version observer.
 */
using log4net;
using OBSCURAS.Properties;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using PhotographicResult;

namespace OBSCURAS.Controllers
{
    public class CutDeviceVersionCheck
    {
        /// <summary>
        /// These are read once, when the class is first used, so later changes to the settings do
        /// not reach these fields.
        /// </summary>
        private static string lowerFWVersion = Settings.Default.LowerFWVersion;
        private static string cmpFWVersion = Settings.Default.CmpFWVersion;
        private static string cmpAppVersion = Application.ProductVersion;
        public static string getFWVersion = "";
        public static string getAppVersion = "";
        public static string preFWVersion = "";
        public static readonly string showDetectEdgeResultFormFWVersion = Settings.Default.ShowDetectEdgeResultFormFWVersion;
        public CutDeviceVersionCheck()
        { }
        ~CutDeviceVersionCheck()
        {}

        /// <summary>
        /// Because this is async void, callers cannot await it or learn when the dialogs close;
        /// every exception inside is caught and logged instead of escaping.
        /// </summary>
        public static async void CheckVersion()
        {
            try
            {
                double dblLowerFWVer = StringVerToDouble(lowerFWVersion);
                double dblCmpFWVer = StringVerToDouble(cmpFWVersion);
                double dblAppVer = StringVerToDouble(cmpAppVersion);

                double dblGetDevicdVer = StringVerToDouble(getFWVersion);
                double dblGetAppVersion = StringVerToDouble(getAppVersion);

                // A device version of 0 means empty or unparsable, and then all three checks are
                // skipped. The checks exclude one another and run in this order: below the hard
                // lower limit quits at once, below the recommended version asks, and only firmware
                // that passes both leads on to the app version check.
                if (dblGetDevicdVer != 0)
                {
                    if (dblGetDevicdVer < dblLowerFWVer)
                    {
                        Log.Loggg.Info("CutDevice Ver.Check : FW Lower limit");
                        // At this await, control goes back to the caller of CheckVersion, which
                        // carries on before any dialog is shown.
                        await Task.Delay(1000);

                        // Error送出
                        MessageBox.Show(Resources.ErrorMessageFWLowerLimit, Resources.ErrorMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        // Terminates
                        QuitApplication();
                    }
                    else if (dblGetDevicdVer < dblCmpFWVer)
                    {
                        Log.Loggg.Info("CutDevice Ver.Check : FW Lower recommend");
                        await Task.Delay(1000);

                        // Question Yes:No
                        DialogResult retResult = MessageBox.Show(string.Format(Resources.MessageFWRecommendVersion, cmpFWVersion), Resources.ConfirmMessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                        // Terminates
                        if (retResult != DialogResult.Yes)
                        {
                            QuitApplication();
                        }
                    }
                    else if (dblGetAppVersion != 0 && dblGetAppVersion > dblAppVer)
                    {
                        Log.Loggg.Info("CutDevice Ver.Check : OBSCURAS Lower recommend");
                        await Task.Delay(1000);

                        // Question Yes:No
                        var retResult = MessageBox.Show(string.Format(Resources.MessageOBSCURASRecommendVersion, getAppVersion), Resources.ConfirmMessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                        if (retResult != DialogResult.Yes)
                        {
                            // Terminates
                            QuitApplication();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError($"CutDevice Version Check Failed:{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 文字列から数値を作る
        /// </summary>
        /// <param name="strVersion"></param>
        private static double StringVerToDouble(string strVersion)
        {
            double verInfo = 0;

            try
            {
                int nMajorVersion = 0;
                int nMinerVersion = 0;
                // Trailing NUL padding becomes spaces, and int.TryParse accepts spaces around a
                // number, so "1.2\0\0" still gives 1.002. A null input throws here; like a string
                // with no dot, which fails on verSplit[1], it is caught, logged and returns 0.
                strVersion = strVersion.Replace('\0', ' ');
                
                if (!string.IsNullOrWhiteSpace(strVersion))
                {
                    string[] verSplit = strVersion.Split('.');
                    if (int.TryParse(verSplit[0], out nMajorVersion) && int.TryParse(verSplit[1], out nMinerVersion))
                    {
                        // Only the first two parts count, and the minor part in thousandths, so "3.2.5"
                        // gives 3.002 and "1.10" is above "1.9".
                        verInfo = nMajorVersion + nMinerVersion / 1000.0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Loggg.ExceptionError($"StringVerToDouble Failed:{ex.Message}", ex);
            }

            return verInfo;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public static void QuitApplication()
        {
            TermDeviceVersion term = new TermDeviceVersion();
            term.IsQuitApplication = true;

            Log.Loggg.Info("CutDevice Ver.Check : Termination Notice");
            // Only the observer's SendStop passes the stop request on; the method itself does not
            // exit the process.
            ObserverCutDeviceVersion.GetOvserverCutDeviceVersionInstance().SendStop();
        }

        public static bool IsShowDetectEdgeResultFormVersion()
        {
            // The comparison is strict: a device exactly at the configured version, or one whose
            // version is empty or unparsable (0), returns false.
            return (StringVerToDouble(showDetectEdgeResultFormFWVersion) < StringVerToDouble(getFWVersion));
        }
    }

    public class TermDeviceVersion
    {
        public bool IsQuitApplication { get; set; }
    }
}
