using System;
using System.Collections.Generic;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Response.ResGetStatus
{
    /// <summary>
    /// I26型のレスポンスブロック: the stored result of the shooting ID in request bytes 0-1.
    /// Shots (process 1, 2, 5): [0-1] shooting ID, [2-3] result code, [4-5] pattern ID,
    /// [6-7] pattern data size n, [8..8+n) pattern data.
    /// Teaching (process 6, 7): [0-1] shooting ID, [2-3] teaching result code, [4-7] X, [8-11] Y,
    /// [12-15] angle (int32). All values little-endian.
    /// </summary>
    internal class MdlResponseGetStatus : MdlResponseBaseData
    {
        /// <summary>
        /// 情報取得結果レスポンス
        /// </summary>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="type">データ型</param>
        /// <param name="position">進捗</param>
        /// <param name="processCode">処理コード</param>
        /// <param name="reqData">リクエストしたデータ</param>
        public MdlResponseGetStatus(byte[] deviceCode, byte type, byte position, byte processCode, byte[] reqData)
        {
            DeviceCode = deviceCode; // デバイスコード
            FunctionCode = "I26"; // 機能コード
            // Set before GetBytesValiableData, which reads the shooting ID from it.
            RequestData = reqData; // リクエストしたデータ
            Param = new MdlParam();
            Param.position = position; // パラメーター.進捗
            Param.type = type;  // パラメーター.タイプ
            Param.process = processCode;  // パラメーター.処理
            Param.dataSize = 0; // パラメーター.データサイズ
            Param.variableData = GetBytesValiableData(type, processCode); // パラメーター.可変データのバイト配列
            Param.dataSize = (ushort)Param.variableData.Length;
        }

        /// <summary>
        /// 可変データのバイト配列の取得
        /// </summary>
        /// <param name="type"></param>
        /// <param name="process"></param>
        protected override byte[] GetBytesValiableData(byte type, byte process)
        {
            if (type != 10)
            {
                return base.GetBytesValiableData(type, process);
            }

            ushort shootingID = BitConverter.ToUInt16(new byte[] { RequestData[0], RequestData[1] }, 0);
            switch ((MdlCommandConst.ExecuteShootingProcessCode)process)
            {
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingShooting:
                case MdlCommandConst.ExecuteShootingProcessCode.TeachingStop:
                    return GetTeachingResult(shootingID);
                default:
                    return GetShootingResult(shootingID);
            }
        }

        /// <summary>
        /// 撮影結果データを作成する
        /// </summary>
        private byte[] GetShootingResult(ushort shootingID)
        {
            var result = new List<byte>();
            result.AddRange(BitConverter.GetBytes(shootingID));

            InternalHoldingData data = ShootingDataStocker.GetOneShootingData(shootingID);
            if (data == null)
            {
                // 未登録のシャッティングID
                result.AddRange(BitConverter.GetBytes((ushort)CommonValue.ShootingResultCode.NoData));
                result.AddRange(BitConverter.GetBytes((ushort)CommonValue.PatternID.Still));
                result.AddRange(BitConverter.GetBytes((ushort)0));
                return result.ToArray();
            }

            lock (ShootingDataStocker.ObjStatusLock)
            {
                result.AddRange(BitConverter.GetBytes(data.ShootingResultCode));
                // No pattern data yet while the result is being calculated.
                byte[] rData = data.PatternData?.GetRData() ?? new byte[0];
                result.AddRange(BitConverter.GetBytes(data.PatternData?.PatternID ?? (ushort)CommonValue.PatternID.Still));
                result.AddRange(BitConverter.GetBytes((ushort)rData.Length));
                result.AddRange(rData);
            }
            return result.ToArray();
        }

        /// <summary>
        /// ティーチング結果データを作成する
        /// </summary>
        private byte[] GetTeachingResult(ushort shootingID)
        {
            var result = new List<byte>();
            result.AddRange(BitConverter.GetBytes(shootingID));

            PhotographicResult.TeachingResultData data = TeachingDataStocker.GetOneShootingData(shootingID);
            if (data == null)
            {
                // 未登録のシャッティングID
                data = new PhotographicResult.TeachingResultData();
                data.ResultCode = PhotographicResult.TeachingResultCode.NoOperation;
            }
            result.AddRange(BitConverter.GetBytes((ushort)data.ResultCode));
            result.AddRange(BitConverter.GetBytes(data.X));
            result.AddRange(BitConverter.GetBytes(data.Y));
            result.AddRange(BitConverter.GetBytes(data.Angle));
            return result.ToArray();
        }
    }
}
