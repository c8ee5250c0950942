/*
 * Builds the F26 acknowledgement response for shooting-related requests and picks its variable
 * data from the process code. For a shooting execution it reads a shooting ID from the stored
 * request bytes, looks up that shot in ShootingDataStocker and sends its parsing time. A
 * calibration sends a configured wait time instead. The constructor must store RequestData and a
 * fresh Param before it computes the variable data, because the helpers read the former and write
 * dataSize into the latter.
 */
using System;

namespace OBSCURAS.ExternalComm.Data.Response
{
    /// <summary>
    /// F**型のレスポンスブロック（正常時の受領応答のみの場合）
    /// </summary>
    internal class MdlResponseFunction : MdlResponseBaseData
    {
        public MdlResponseFunction()
        {
            FunctionCode = "F26";
        }

        /// <summary>
        /// 撮影/微調整/シュート一括取込結果レスポンス(受領応答のみ)
        /// </summary>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">データ型</param>
        /// <param name="position">進捗</param>
        /// <param name="processCode">処理コード</param>
        public MdlResponseFunction(byte[] deviceCode, byte type, byte position, byte processCode, byte[] reqData)
        {
            DeviceCode = deviceCode; // デバイスコード
            FunctionCode = "F26"; // 機能コード
            // This must be assigned before GetBytesValiableData runs at the end of the
            // constructor, since the shooting-execution path reads bytes 4 and 5 of this array.
            RequestData = reqData; // リクエストしたデータ
            Param = new MdlParam();
            Param.position = position; // パラメーター.進捗
            Param.type = type;  // パラメーター.タイプ
            Param.process = processCode;  // パラメーター.処理
            // Zero is set before the variable data is built, so helpers that need a payload can
            // raise it to 2 without that value being overwritten afterwards.
            Param.dataSize = 0; // パラメーター.データサイズ
            Param.variableData = GetBytesValiableData(type, processCode); // パラメーター.可変データのバイト配列
        }

        /// <summary>
        /// 可変データのバイト配列の取得
        /// </summary>
        /// <param name="type"></param>
        /// <param name="process"></param>
        protected override byte[] GetBytesValiableData(byte type, byte process)
        {
            byte[] variableData = base.GetBytesValiableData(type, process);
            // Process codes not listed below keep the base class result unchanged.
            switch ((MdlCommandConst.ExecuteShootingProcessCode)process)
            {
                // 撮影実行
                case MdlCommandConst.ExecuteShootingProcessCode.ShootingExecution:
                    variableData = GetTimeUpToParsingEnd();
                    break;
                // キャリブレーション実行
                case MdlCommandConst.ExecuteShootingProcessCode.Calibration:
                    variableData = GetTimeUpToParsingEndForCalibration();
                    break;
                // 連続撮影実行
                case MdlCommandConst.ExecuteShootingProcessCode.ContinuousShootingExecution:
                case MdlCommandConst.ExecuteShootingProcessCode.ContinuousShootingEnd:
                case MdlCommandConst.ExecuteShootingProcessCode.BarcodeShooting:
                    Param.dataSize = 0; // 可変データなし
                    variableData = new byte[0];
                    break;
            }

            return variableData;
        }
        /// <summary>
        /// 撮影時間を含むデータを作成する
        /// </summary>
        private byte[] GetTimeUpToParsingEnd()
        {
            // Two bytes of payload are declared here. The shooting ID is then taken from request
            // bytes 4 and 5 in the machine's byte order, so on a little-endian machine 0x05, 0x00
            // selects ID 5, and that shot's TimeUpToParsingEnd is sent.
            Param.dataSize = 2; // データサイズ

            // 要求の受領時からの応答処理解析が完了するまでにかかった時間（10ms単位）
            ushort timeUpToParsingEnd = ShootingDataStocker.GetOneShootingData(BitConverter.ToUInt16(new byte[] { RequestData[4], RequestData[5] }, 0)).TimeUpToParsingEnd;
            // 撮影完了後、結果送出時に取得した値を返す

            return convertUShortToByteArray2(timeUpToParsingEnd);
        }

        private byte[] GetTimeUpToParsingEndForCalibration()
        {
            Param.dataSize = 2; // データサイズ

            // The configured calibration wait time is cast to ushort to fit the two-byte field.
            ushort timeUpToParsingEnd = (ushort)Properties.Settings.Default.DetectWaitTimeForCaribration;

            return convertUShortToByteArray2(timeUpToParsingEnd);
        }
    }
}
