/*
 * Handles a function request by first checking the variable-data size its process code expects.
 * Only if that check passes does it record the shooting ID the request carries. Shot, calibration
 * and barcode requests add an entry to ShootingDataStocker. Teaching requests go to
 * TeachingDataStocker, whose results the status response later reads by shooting ID.
 */
using System;

namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// 機能（F26）リクエストデータ格納クラス。
    /// 受け付けたシャッティングIDの保持データを作成する。
    /// </summary>
    class MdlRequestFunction : MdlRequestBase
    {
        #region Public Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdlRequestFunction(MdlRequestBase reqBase)
            : base(reqBase)
        {
            //データチェック
            this.ValidateData();

            // The store entry is created only for a valid request.
            if (!this.IsDataError)
            {
                // A process code outside the listed cases passes validation and reaches
                // SetRecvData, where its default case records nothing.
                this.SetRecvData();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// 取り込んだデータの内容を解析して、シャッティングIDの保持データを作成する。
        /// </summary>
        protected override void SetRecvData()
        {
            var byteData = this.Param.variableData;
            // The process byte is cast to the enum, and any value the enum does not name falls to
            // the default case.
            switch ((MdlCommandConst.ExecuteShootingProcessCode)this.Param.process)
            {
                case MdlCommandConst.ExecuteShootingProcessCode.ShootingExecution:
                case MdlCommandConst.ExecuteShootingProcessCode.Calibration:
                    // [2-3] パターンID, [4-5] シャッティングID
                    ShootingDataStocker.AddData(ToUShort(byteData, 4), new InternalHoldingData(), true);
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting:
                    // [2-3] シャッティングID, [4-5] 画像番号: the first image starts a new entry,
                    // later images are added to it.
                    ShootingDataStocker.AddData(ToUShort(byteData, 2), new InternalHoldingData(), ToUShort(byteData, 4) == 1);
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingShooting:
                    // [0-1] シャッティングID
                    TeachingDataStocker.AddData(ToUShort(byteData, 0), null, true);
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingStop:
                    // Keeps the entry of the teaching being stopped.
                    TeachingDataStocker.AddData(ToUShort(byteData, 0), null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 引数の値が正常かチェックする: the variable data must have the process's size.
        /// </summary>
        protected override void ValidateData()
        {
            // Runs the base check first; the base version does nothing.
            base.ValidateData();

            // -1 marks a process with no expected size, and requests with such a process are never
            // flagged.
            int dataSize = -1;
            switch ((MdlCommandConst.ExecuteShootingProcessCode)this.Param.process)
            {
                case MdlCommandConst.ExecuteShootingProcessCode.ShootingExecution:
                case MdlCommandConst.ExecuteShootingProcessCode.Calibration:
                    dataSize = 6;
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting:
                    dataSize = 18;
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingShooting:
                    dataSize = 10;
                    break;
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingStop:
                    dataSize = 2;
                    break;
                default:
                    break;
            }

            //データサイズが期待値でなければデータ異常
            if (dataSize != -1 && this.Param.dataSize != dataSize)
            {
                // Example: a barcode request that declares 10 bytes instead of 18 is flagged and
                // logged with its process and size, and no entry is added.
                IsDataError = true;
                Log.Loggg.Error(string.Format("param invalid. 'data error.<Function>({0},{1})'", this.Param.process, this.Param.dataSize));
            }
        }

        #endregion

        #region private Method

        private static ushort ToUShort(byte[] byteData, int index)
        {
            // Reads the bytes at index and index+1 in BitConverter's order, so 34 12 gives 0x1234
            // on little-endian; an index+1 past the array throws.
            return BitConverter.ToUInt16(new byte[] { byteData[index], byteData[index + 1] }, 0);
        }

        #endregion
    }
}
