/*
 * Holds an O26 request exchanged with the device and acts on it according to its process code.
 * Some constructors build an outgoing request from fields. Others take a received one, as raw
 * bytes or as an already parsed MdlRequestBase, and run SetRecvData on it; the MdlRequestBase path
 * validates first and skips dispatch when the data is flagged bad. SetRecvData checks the declared
 * data size against the payload, then resets stocked shooting and calibration data, stores
 * correction parameters for a group, or starts or stops camera grabbing.
 */
using System;

namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// その他リクエストデータ格納クラス。
    /// </summary>
    class MdlRequestOther : MdlRequestBase
    {
        #region Public Constructor

        /// <summary>
        /// MdlRequestOtherクラスの新しいインスタンスを生成する。
        /// </summary>
        public MdlRequestOther()
        {
            this.FunctionCode = "O26";
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="recvLineByteArray">デバイスから受け取ったのバイト配列</param>
        public MdlRequestOther(byte[] recvLineByteArray)
            : base(recvLineByteArray)
        {
            this.FunctionCode = "O26";

            // Parses the received payload right away, so the dispatch in SetRecvData runs during
            // construction.
            this.SetRecvData();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MdlRequestOther(MdlRequestBase reqBase)
            : base(reqBase)
        {
            //DeviceCode
            this.DeviceCode = reqBase.DeviceCode;
            //機能コード
            this.FunctionCode = reqBase.FunctionCode;
            //Param
            this.Param.type = reqBase.Param.type;
            this.Param.position = reqBase.Param.position;
            this.Param.process = reqBase.Param.process;
            this.Param.dataSize = reqBase.Param.dataSize;
            // Only the array reference is assigned, so the payload array is shared with reqBase.
            this.Param.variableData = reqBase.Param.variableData;
            //チェックサム
            this.CheckSum = reqBase.CheckSum;

            //データチェック
            this.ValidateData();

            // A request flagged as bad by ValidateData is not dispatched, so it triggers no resets
            // or camera commands.
            if (!this.IsDataError)
            {
                this.SetRecvData();
            }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MdlRequestOther(byte[] deviceCode, byte position, byte processCode)
        {
            //初期化
            this.DeviceCode = deviceCode;
            this.FunctionCode = "O26";
            // Outgoing request with type 1 and a declared eight-byte payload, but no payload bytes
            // attached.
            this.Param = new MdlParam
            {
                position = position,
                type = 1,
                process = processCode,
                dataSize = 8,
                variableData = null
            };
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MdlRequestOther(byte[] deviceCode, string function, byte type, byte position, byte process, ushort dataSize, byte[] variableData, byte checkSum)
        {
            //初期化
            this.DeviceCode = deviceCode;
            this.FunctionCode = function;
            this.Param = new MdlParam
            {
                type = type,
                position = position,
                process = process,
                dataSize = dataSize,
                variableData = variableData
            };
            this.CheckSum = checkSum;
        }

        #endregion

        #region Method

        /// <summary>
        /// 取り込んだデータの内容を解析して、対応する処理を実行する。
        /// </summary>
        protected override void SetRecvData()
        {
            //変数データサイズが一致しなければデータ異常
            if (Param.dataSize != Param.variableData.Length)
            {
                // A mismatch, for example a declared size of 14 with only 8 bytes present, flags
                // the request and returns before any process code is acted on.
                IsDataError = true;
                Log.Loggg.Error(string.Format("param invalid. 'data size error.({0},{1})'", Param.variableData.Length, Param.dataSize));
                return;
            }

            //プロセスコードによって実行する処理を変更する
            switch ((MdlCommandConst.OtherRequestProcessCode)this.Param.process)
            {
                case MdlCommandConst.OtherRequestProcessCode.Initialize:
                    //初期化
                    this.SetDataForSettingInitialize();
                    break;
                case MdlCommandConst.OtherRequestProcessCode.CorrectParameter:
                    //補正データ設定
                    this.SetDataForSettingCorrectParameter();
                    break;
                case MdlCommandConst.OtherRequestProcessCode.CaptureStartRequest:
                    // Both capture commands tag the grab task with the MDLUsing status; start
                    // passes 0 and stop passes 100 as the second argument.
                    Camera.CameraCommand.Getinstance().StartGrabTask(Common.CameraCommon.GrabStatus.MDLUsing, 0);
                    break;
                case MdlCommandConst.OtherRequestProcessCode.CaptureStopRequest:
                    Camera.CameraCommand.Getinstance().StopGrabTask(Common.CameraCommon.GrabStatus.MDLUsing, 100);
                    break;
                //フォーカスコールのオプションプロセス（別プロセスコードで同時に処理を行うため記述なし）
                case MdlCommandConst.OtherRequestProcessCode.FoucsCorrection:
                // FoucsCorrection and unknown process codes fall through with no action.
                default:
                    break;
            }
        }

        /// <summary>
        /// 引数の値が正常かチェックする。
        /// </summary>
        protected override void ValidateData()
        {
            // Adds no checks of its own beyond the base validation.
            base.ValidateData();
        }

        #endregion


        #region private Method

        /// <summary>
        /// Logs, then resets ShootingDataStocker and after it CalibrationZ.
        /// </summary>
        private void SetDataForSettingInitialize()
        {
            Log.Loggg.Info("Initialize stock data.");
            ShootingDataStocker.Reset();
            Calibration.CalibrationZ.Reset();
        }

        /// <summary>
        /// Decodes a 14-byte correction payload and stores it under its group number.
        /// </summary>
        private void SetDataForSettingCorrectParameter()
        {
            #region Get Data
            //データサイズが期待値でなければデータ異常
            if (this.Param.dataSize != 14)
            {
                // Any other size is flagged as a data error before indexing, since the fixed
                // offsets below read up to byte 13.
                IsDataError = true;
                Log.Loggg.Error(string.Format("param invalid. 'data error.<Shooting Execution>({0})'", this.Param.dataSize));
                return;
            }

            // Layout: bytes 0-1 hold the group number (unsigned 16-bit). Bytes 2-5, 6-9 and 10-13
            // hold horizontal rotation, horizontal perspective and vertical perspective, each a
            // signed 32-bit value that BitConverter reads in the machine's byte order.
            var byteData = this.Param.variableData;
            //グループ番号
            var groupNo = BitConverter.ToUInt16(new byte[] { byteData[0], byteData[1] }, 0);
            //水平方向回転角度
            var horizontalRotation = BitConverter.ToInt32(new byte[] { byteData[2], byteData[3], byteData[4], byteData[5] }, 0);
            //水平方向遠近補正
            var horizontalPerspective = BitConverter.ToInt32(new byte[] { byteData[6], byteData[7], byteData[8], byteData[9] }, 0);
            //垂直方向遠近補正
            var verticalPerspective = BitConverter.ToInt32(new byte[] { byteData[10], byteData[11], byteData[12], byteData[13] }, 0);
            #endregion

            // When an entry exists for the group, its three values are set on it; a new entry is
            // added only when none is found.
            var correctionData = ShootingDataStocker.GetCorrectionValue(groupNo);
            if (correctionData != null)
            {
                correctionData.HorizontalRotation = horizontalRotation;
                correctionData.HorizontalPerspective = horizontalPerspective;
                correctionData.VerticalPerspective = verticalPerspective;
            }
            else
            {
                ShootingDataStocker.AddCorrectionValue(groupNo, horizontalRotation, horizontalPerspective, verticalPerspective);
            }
        }

        #endregion
    }
}
