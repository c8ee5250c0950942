/*
 * Loads and saves camera exposure, gain and white-balance settings as JSON at a path the caller
 * supplies. GetCameraSettingRoot reads an existing file; if none exists it builds the defaults
 * from SetDefault, writes them to that path at once and returns them, so the next call for that
 * path reads the saved file. WriteJson replaces the file with the serialized object; the class
 * keeps no state between calls.
 */
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Log;
using System.IO;
using System.Text.Json;

namespace OBSCURAS.Json
{   
    public sealed class CameraSettingJson
    {
        #region field

        /// <summary>コンテンツ格納クラス</summary>
        [System.Serializable]
        internal class CameraSettingRoot
        {
            public CameraSetting CameraSetting { get; set; }
            public CameraSettingRoot()
            {
                CameraSetting = new CameraSetting();
            }
        }

        /// <summary> CameraSetting </summary>
        [System.Serializable]
        internal class CameraSetting
        {
            /// <summary>
            /// Exposure: Use
            /// </summary>
            public bool ExposureOfFrameRate { get; set; }
            public bool AutoExposure { get; set; }
            public double ExposureTime { get; set; }
            public double ExposureLimitMin { get; set; }
            public double ExposureLimitMax { get; set; }
            public int AutoLuminanceTarget { get; set; }
            /// <summary>
            /// Gain: use
            /// </summary>
            public bool AutoGain { get; set; }
            public int GainValue1 { get; set; }
            public int GainValue2 { get; set; }
            public int GainLimitMin { get; set; }
            public int GainLimitMax { get; set; }
            public bool AutoWhiteBalance { get; set; }
            public int RatioRed { get; set; }
            public int RatioGreen { get; set; }
            public int RatioBlue { get; set; }
        }


        #endregion

        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private CameraSettingJson()
        {
        }

        /// <summary>取得用メソッド</summary>
        /// <returns>システム設定コンテンツ</returns>
        internal static CameraSettingRoot GetCameraSettingRoot( string filePath)
        {
            // Both branches replace this instance, so it only gives the local its type.
            var root = new CameraSettingRoot();
            if (File.Exists(filePath))
            {
                root = Utility.ReadJson<CameraSettingRoot>(filePath);
            }
            else
            {
                root = SetDefault();
                WriteJson(root, filePath);
            }
            return root;
        }


        /// <summary>
        /// Serializes whatever it is given, so a null object is written as the text null; any old
        /// file is deleted first so the new text replaces it wholly.
        /// </summary>
        internal static void WriteJson(CameraSettingRoot jsonObj, string filePath)
        {
            var json = System.Text.Json.JsonSerializer.Serialize(jsonObj);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            File.WriteAllText(filePath, json);
            Loggg.Info("Update setting items");
        }

        internal static CameraSettingRoot SetDefault()
        {
            // The nested initializer CameraSetting = { ... } sets properties on the CameraSetting
            // the constructor already created instead of assigning a new object.
            return new CameraSettingRoot()
            {
                CameraSetting = {
                    ExposureOfFrameRate = false,
                    AutoExposure = false,
                    ExposureTime = 10,
                    ExposureLimitMin = 10,
                    ExposureLimitMax = 100,
                    AutoLuminanceTarget = 10,
                    AutoGain = false,
                    GainValue1 = 0,
                    GainValue2 = 10,
                    GainLimitMin = 10,
                    GainLimitMax = 100,
                    AutoWhiteBalance = false,
                    RatioRed = 10,
                    RatioGreen = 10,
                    RatioBlue = 10
                }
            };

        }
    }
}
