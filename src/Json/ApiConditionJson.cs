/*
 * Keeps one process-wide copy of the per-camera API conditions and saves it as JSON in a file
 * named after the connected camera. GetApiConditionRoot reads that file only while no copy is
 * held, and on a positive calibration size pushes it into the PixelData singleton; while nothing
 * is held and no file exists it returns null and creates nothing. WriteCalibrationSize goes the
 * other way, copying PixelData's size into the held copy and saving it through WriteJson. FilePath
 * is rebuilt from the current camera id on every call, so each write goes to the file of whichever
 * camera is connected at that moment.
 */
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Properties;
using System.IO;

namespace OBSCURAS.Json
{
    public class ApiConditionJson
    {
        #region field
        /// <summary>
        /// Only WriteJson takes this lock; the loads in GetApiConditionRoot and
        /// WriteCalibrationSize run without it.
        /// </summary>
        private static readonly object objLock = new object();
        private static Const _Const = new Const();

        /// <summary>コンテンツ格納クラス</summary>
        public class ApiConditionRoot
        {
            public ApiCondition ApiCondition { get; set; }
            public ApiConditionRoot()
            {
                ApiCondition = new ApiCondition();
            }
        }

        /// <summary>
        /// Copy shared by all callers; once set it is returned as is and the file is not read
        /// again.
        /// </summary>
        public static ApiConditionRoot _ApiConditionRoot { get; set; }

        /// <summary>The connected camera's file: its id with ':' replaced by '_'.</summary>
        private static string FilePath => Path.Combine(_Const.DEFAULT_DIRECTORY_OUTPUT_API_CONDITION, $"{CameraCommand.Getinstance().ConnectCameraId?.Replace(":", "_")}.json");


        /// <summary> ApiCondition </summary>
        public class ApiCondition
        {
            public double CalibrationSize { get; set; }
            public string SelectedConditionFileName { get; set; }
            public int DetectionMode { get; set; }
        }

        public static ApiConditionRoot GetApiConditionRoot()
        {
            var path = FilePath;
            if (_ApiConditionRoot == null)
            {
                if (File.Exists(path))
                {
                    _ApiConditionRoot = Utility.ReadJson<ApiConditionRoot>(path);
                    // The lifted comparison is false for a null root or condition as well as for a
                    // size of 0 or below, so PixelData keeps its current value in those cases.
                    if (0 < _ApiConditionRoot?.ApiCondition?.CalibrationSize)
                    {
                        Calibration.PixelData.GetInstance().OnePixelSize_um = _ApiConditionRoot.ApiCondition.CalibrationSize;
                        Log.Loggg.Info($"CalibrationSize: {_ApiConditionRoot.ApiCondition.CalibrationSize}");
                    };
                }
            }
            return _ApiConditionRoot;
        }

        public static void WriteJson()
        {
            lock (objLock)
            {
                if (_ApiConditionRoot == null)
                {
                    return;
                }
                var str = System.Text.Json.JsonSerializer.Serialize(_ApiConditionRoot);
                // An empty or literal null result leaves the existing file untouched.
                if (string.IsNullOrEmpty(str) || str == "null")
                {
                    return;
                }
                var path = FilePath;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.WriteAllText(path, str);
                Log.Loggg.Info("Update setting items");
            }
        }

        /// <summary>
        /// Reads the connected camera's file if none has been loaded, so its other conditions are
        /// kept, and creates the root when there is no file, so a first calibration still gets saved.
        /// </summary>
        public static void WriteCalibrationSize()
        {

            if (_ApiConditionRoot == null)
            {
                var path = FilePath;
                _ApiConditionRoot = (File.Exists(path) ? Utility.ReadJson<ApiConditionRoot>(path) : null) ?? new ApiConditionRoot();
            }
            _ApiConditionRoot.ApiCondition.CalibrationSize = Calibration.PixelData.GetInstance().OnePixelSize_um;
            WriteJson();
        }

        #endregion




    }
}
