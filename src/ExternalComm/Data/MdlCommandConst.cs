/*
 * Constants for MDL commands: the accepted device codes, the three function codes, and the byte
 * process codes carried by F26 and O26 requests, numbered from 1.
 */
namespace OBSCURAS.ExternalComm.Data
{
    /// <summary>
    /// MDLコマンドの定数
    /// </summary>
    public static class MdlCommandConst
    {
        /// <summary>デバイスコード</summary>
        public static readonly byte[][] DeviceCodes = { new byte[] { 0xff, 0xff, 0xff } };

        /// <summary>受け付ける機能コード</summary>
        public static readonly string[] FUNCTION_CODES = { "I26", "F26", "O26" };

        /// <summary>F26 の処理コード</summary>
        public enum ExecuteShootingProcessCode : byte
        {
            /// <summary>
            /// These explicit byte values are what a request's process byte holds, so renumbering a
            /// member changes how received commands are read.
            /// </summary>
            ShootingExecution = 1,
            Calibration = 2,
            ContinuousShootingExecution = 3,
            ContinuousShootingEnd = 4,
            BarcodeShooting = 5,
            TeachingShooting = 6,
            TeachingStop = 7,
        }

        /// <summary>O26 の処理コード</summary>
        public enum OtherRequestProcessCode : byte
        {
            /// <summary>
            /// Numbering starts at 1 here as well, so 0 matches no member.
            /// </summary>
            Initialize = 1,
            CorrectParameter = 2,
            CaptureStartRequest = 3,
            CaptureStopRequest = 4,
            FoucsCorrection = 5,
            TeachingFlagSetting = 6,
            ShootingOriginSetting = 7,
            OperationModeSetting = 8,
            ResetSwitchSetting = 9,
        }
    }
}
