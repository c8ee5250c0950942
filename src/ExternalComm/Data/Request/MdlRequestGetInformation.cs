/*
 * Handles an information request once it has confirmed the 18-byte variable data. It reads the
 * cutting machine's firmware version and the recommended application version as ASCII, with
 * trailing NULs removed. Both values are published to CutDeviceVersionCheck, and a version check
 * runs only when the firmware version differs from the one last seen.
 */
using OBSCURAS.Controllers;
using System;
using System.Text;

namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// 情報取得（I26）リクエストデータ格納クラス。
    /// 可変データ: [0-1] シャッティングID、[2-9] カット機のファームウェアバージョン、
    /// [10-17] 推奨OBSCURASバージョン（ASCII、後ろをNULで埋める）。
    /// </summary>
    class MdlRequestGetInformation : MdlRequestBase
    {
        #region Const
        /// <summary>
        /// 2 bytes of shooting ID plus two 8-byte version fields.
        /// </summary>
        private const int DATA_SIZE = 18;
        private const int VERSION_LENGTH = 8;
        #endregion

        #region Property
        /// <summary>カット機のファームウェアバージョン</summary>
        public string FWVersion { get; private set; }

        /// <summary>推奨OBSCURASバージョン</summary>
        public string AppVersion { get; private set; }
        #endregion

        #region Public Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdlRequestGetInformation(MdlRequestBase reqBase)
            : base(reqBase)
        {
            //データチェック
            this.ValidateData();

            // A wrong size leaves both versions unset and CutDeviceVersionCheck untouched.
            if (!this.IsDataError)
            {
                this.SetRecvData();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// 取り込んだデータの内容を解析する。
        /// </summary>
        protected override void SetRecvData()
        {
            // [0-1] シャッティングID (read by the response)
            var byteData = this.Param.variableData;
            //ファームウェアバージョン
            this.FWVersion = Encoding.ASCII.GetString(byteData, 2, VERSION_LENGTH).TrimEnd('\0');
            //推奨OBSCURASバージョン
            this.AppVersion = Encoding.ASCII.GetString(byteData, 2 + VERSION_LENGTH, VERSION_LENGTH).TrimEnd('\0');

            // カット機のバージョンを保持し、ファームウェアバージョンが変わったらバージョンチェックを行う。
            CutDeviceVersionCheck.getFWVersion = this.FWVersion;
            // Both values are stored on every valid request, even when unchanged. Example: "1.2"
            // followed by six NULs becomes "1.2".
            CutDeviceVersionCheck.getAppVersion = this.AppVersion;
            if (CutDeviceVersionCheck.preFWVersion != this.FWVersion)
            {
                Log.Loggg.Info(string.Format("CutDevice FW Version : {0}", this.FWVersion));
                // Updated before CheckVersion runs, so the next request with the same firmware
                // version skips the check.
                CutDeviceVersionCheck.preFWVersion = this.FWVersion;
                CutDeviceVersionCheck.CheckVersion();
            }
        }

        /// <summary>
        /// 引数の値が正常かチェックする。
        /// </summary>
        protected override void ValidateData()
        {
            base.ValidateData();

            //データサイズが期待値でなければデータ異常
            if (this.Param.dataSize != DATA_SIZE)
            {
                // Example: a declared size of 16 is flagged and logged with that size.
                IsDataError = true;
                Log.Loggg.Error(string.Format("param invalid. 'data error.<Get Information>({0})'", this.Param.dataSize));
            }
        }

        #endregion
    }
}
