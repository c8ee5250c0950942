/*
 * Paths of the JSON settings, made of three folders and three files, each joined under
 * CommonValue.ALLUSER_PROFILE_FOLDER.
 */
using OBSCURAS.ExternalComm.Commons;
using System.IO;

namespace OBSCURAS.Common
{
    /// <summary>
    /// Folders and file names of the JSON settings, under the data folder.
    /// </summary>
    public class Const
    {
        /// <summary>
        /// Each property is get-only and its initializer runs once per Const instance, so the paths
        /// follow the folder value at the time of construction.
        /// </summary>
        public string DEFAULT_DIRECTORY_OUTPUT_API_CONDITION { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "ApiCondition");
        public string DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "SimpleAdjustmentCondition");
        public string DEFULT_DIRECTORY_OUTPUT_CAMERA_SETTING { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "CameraSetting");
        public string FILE_NAME_CAMERA_DEVICE { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "CameraDevice.json");
        public string FILE_NAME_CUT_DEVICE { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "CutDevice.json");
        public string FILE_NAME_MODEL_LIST { get; } = Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, "ModelList.json");
    }
}
