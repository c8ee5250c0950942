/*
 * Starts the application as a single instance and prepares the data folders and settings. It then
 * starts the MDL server, the connection check to the cutting machine and the camera, and runs a
 * message loop with only a tray icon. After the loop ends it stops the server and the check task
 * and closes the camera if it is open. A named mutex taken without waiting turns a second launch
 * into an error message and an exit.
 */
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OBSCURAS.SetteingFactory;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace OBSCURAS
{
    internal static class Program
    {
        /// <summary>多重起動防止用のMutex名</summary>
        private const string MUTEX_NAME = "GALTENEX_OBSCURAS";

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 多重起動チェック
            using (var mutex = new Mutex(false, MUTEX_NAME))
            {
                // A timeout of 0 tests the mutex and returns at once. False means another process
                // already holds it.
                if (!mutex.WaitOne(0, false))
                {
                    MessageBox.Show(Properties.Resources.ErrorMessageMultipleStartup, Properties.Resources.ErrorMessageTitle);
                    return;
                }
                try
                {
                    Run();
                }
                finally
                {
                    // The mutex is released in finally, so the name is freed even if Run throws.
                    mutex.ReleaseMutex();
                }
            }
        }

        private static void Run()
        {
            Loggg.Info("******************** Application Start **********************");

            // データフォルダ
            Const cnst = new Const();
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_API_CONDITION);
            Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION);
            Directory.CreateDirectory(cnst.DEFULT_DIRECTORY_OUTPUT_CAMERA_SETTING);

            // 設定ファイル(ProcSetting.jsonは無ければ既定値で作られる)
            AppSettingJson.GetAppSettingRoot();
            var procSetting = ProcSettingJson.GetProcSettingRoot().ProcSetting;

            // カット機からのMDLを受けるサーバー
            if (!MdlServer.Start(procSetting.IpAddress, procSetting.Port))
            {
                // A failed server start only shows a warning, and the application keeps running
                // without the server.
                MessageBox.Show(Properties.Resources.ErrorMessageFirewall, Properties.Resources.ErrorMessageTitle);
            }

            // カット機との接続確認
            CommunicationSequencer.GetInstance().StartCommCheckTask();

            // カット機の設定とカメラ
            var cutDevice = CutDeviceSettingsFactory.GetCutDevice();
            // The camera is opened when a cut device is configured or IsUseCameraConfig returns
            // true. In the second case the device passed may be null.
            if (cutDevice != null || AppSettingJson.IsUseCameraConfig())
            {
                CameraCommand.Getinstance().OpenCamera(cutDevice);
            }

            // カメラごとの条件と、選択されている簡易調整の条件
            string selectedCondition = ApiConditionJson.GetApiConditionRoot()?.ApiCondition?.SelectedConditionFileName;
            if (!string.IsNullOrEmpty(selectedCondition))
            {
                // Only the condition file named in the API condition is loaded, from the simple
                // adjustment folder with .json added. A missing name leaves no condition loaded.
                SimpleAdjustmentConditionJson.GetSimpleAdjustmentConditionRoot(Path.Combine(cnst.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION, selectedCondition + ".json"));
            }

            // タスクトレイ(画面は持たない)
            var taskBar = new TaskBar();

            // Run without a form keeps the message loop going until Application.Exit or ExitThread
            // is called. The shutdown steps below run only after that.
            Application.Run();

            // 終了処理
            MdlServer.Stop();
            CommunicationSequencer.GetInstance().StopCommCheckTask();
            if (CameraCommand.IsOpend)
            {
                CameraCommand.Getinstance().CloseCamera();
            }
        }
    }
}
