/*
 * Reads the application settings from a fixed file in the all-users profile folder into a static
 * root, lazily on first use. Nothing here writes the file back; callers read flags through
 * GetAppSettingRoot or IsUseCameraConfig.
 */
namespace OBSCURAS.Json
{
    class AppSettingJson
    {
        #region field

        private static string FilePath { get; set; } = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.SETTINGFILE_NAME);

        /// <summary>コンテンツ格納クラス</summary>
        internal class AppSettingRoot
        {
            public AppSetting AppSetting { get; set; }
        }

        /// <summary> AppSetting </summary>
        internal class AppSetting
        {
            /// <summary> Debugかどうか  </summary>
            public bool Debug { get; set; }
            /// <summary> 設定ファイルからカメラ設定を参照するかどうか  </summary>
            public bool UseCameraConfig { get; set; }
            public bool IsSaved { get; set; }
            /// <summary> Gainタブの使用可否(ユーザーモード)  </summary>
            public bool IsEnableGainTabInUserMode { get; set; }

            /// <summary>
            /// This initializer and the one on the next property apply whenever an instance is
            /// built without those properties being set.
            /// </summary>
            public int CameraAdjustmentFunctionMode { get; set; } = 0;

            public bool ConfirmManualDetectEdgeMessageEnabled { get; set; } = true;


        }

        private static AppSettingRoot _AppSettingRoot { get; set; }


        #endregion

        private AppSettingJson()
        {

        }

        internal static AppSettingRoot GetAppSettingRoot()
        {
            if (_AppSettingRoot == null)
            {
                // Reads without checking that the file exists; if the read yields null the field
                // stays null and the next call tries again.
                _AppSettingRoot = Utility.ReadJson<AppSettingRoot>(FilePath);
            }
            return _AppSettingRoot;
        }

        /// <summary>
        /// 設定ファイルからカメラ設定を参照するか否かを返す
        /// </summary>
        /// <returns>
        /// true   : 設定ファイルからカメラ設定を参照する
        /// false  : 設定ファイルからカメラ設定を参照しない           
        /// </returns>
        public static bool IsUseCameraConfig()
        {
            var appSettingRoot = GetAppSettingRoot();
            // A missing root or AppSetting section counts as not using the camera config.
            if (null == appSettingRoot || null == appSettingRoot.AppSetting)
            {
                return false;
            }
            return appSettingRoot.AppSetting.UseCameraConfig;
        }

    }
}
