/*
 * Static conditions checked before status display, teaching and edge checks: whether a cut device
 * is configured, whether the last connection check found it, whether MDL arrived recently, and
 * whether calibration data exists. Only the connection result and the time of the last MDL are
 * stored here. The other two are read from the JSON settings on every call.
 */
using System;
using OBSCURAS.Json;

namespace OBSCURAS.Controllers
{
    /// <summary>
    /// システムの稼働条件（状態表示・ティーチング・エッジ確認の前提）を保持する
    /// </summary>
    public static class SystemConditionContainer
    {
        /// <summary>
        /// MDLを最後に受信してからの有効時間（秒）
        /// </summary>
        private const int MDL_RECIVED_VALID_SECONDS = 60;

        private static readonly object objLock = new object();
        private static DateTime? _lastMdlRecived = null;
        private static bool _isConnectCFX = false;

        /// <summary>
        /// カット機が設定されているか
        /// </summary>
        public static bool ExistDeviceSetting
        {
            get
            {
                // If any level of the chain is null the comparison is false, so missing settings
                // mean no device.
                return CutDeviceJson.GetInstance()?.CutDeviceRootItem?.CutDevice?.Count > 0;
            }
        }

        /// <summary>
        /// カット機が接続されているか（CommunicationSequencer の接続確認の結果）
        /// </summary>
        public static bool IsConnectCFX()
        {
            return _isConnectCFX;
        }

        /// <summary>
        /// カット機の接続確認の結果を更新する
        /// </summary>
        public static void UpdateConnectCFX(bool isConnect)
        {
            _isConnectCFX = isConnect;
        }

        /// <summary>
        /// MDLを受信しているか
        /// </summary>
        /// <param name="ignoreTime">true: 起動後に一度でも受信していればよい, false: 有効時間内に受信していること</param>
        public static bool ValidateTimeOfMdlRecived(bool ignoreTime)
        {
            lock (objLock)
            {
                // The time stays null until the first UpdateLastMdlRecived, so both modes return
                // false before any MDL arrives.
                if (_lastMdlRecived == null)
                {
                    return false;
                }
                // Example: an MDL received 45 s ago gives true and one 61 s ago gives false,
                // unless ignoreTime is set; exactly 60 s still counts as valid.
                return ignoreTime || (DateTime.Now - _lastMdlRecived.Value).TotalSeconds <= MDL_RECIVED_VALID_SECONDS;
            }
        }

        /// <summary>
        /// MDLの受信時刻を更新する
        /// </summary>
        public static void UpdateLastMdlRecived()
        {
            lock (objLock)
            {
                _lastMdlRecived = DateTime.Now;
            }
        }

        /// <summary>
        /// キャリブレーションデータがあるか
        /// </summary>
        public static bool ExistsCalibrationSize()
        {
            // Only the presence of CalibrationSize is checked, not its values.
            return ApiConditionJson._ApiConditionRoot?.ApiCondition?.CalibrationSize != null;
        }
    }
}
