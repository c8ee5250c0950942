/*
 * Sends a camera serial-number request to the device and turns the reply into a colon-separated
 * hex string. SendCameraid assembles the header fields, computes a checksum over them, wraps them
 * in an MdlRequestCommunication and hands that to the client's Write, which returns the parsed
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Data.Request;

namespace OBSCURAS.ExternalComm.Data.Logic
{
    /// <summary>
    /// TCP通信処理のロジック部クラス
    /// </summary>
    public class MdlClientLogic
    {
        /// <summary>
        /// カメラシリアル番号要求処理
        /// </summary>
        /// <param name="client"></param>
        /// <param name="cameraId"></param>
        public void SendCameraid(MdlClient client, out string cameraId)
        {
            // Stays null unless the reply carries exactly eight data bytes, so callers must check
            // for null.
            cameraId = null;

            // Collects the header bytes in wire order so the checksum covers the device code, the
            // function code, the three option bytes and the data size.
            var responceByteDataList = new List<byte>();

            //送信要求
            var requestDataByteArray = new byte[11];
            var i = 0;
            //初期化
            var deviceCodeByteArray = new byte[] { 0xff, 0xff, 0xff };
            var functionCode = "IST";
            var type = (byte)1;
            var position = (byte)1;
            var process = (byte)0x40;
            // No variable data follows, so the size field is zero and the two bytes it adds to the
            // checksum input are both zero.
            var dataSize = (ushort)0;
            //デバイスコード
            foreach (var by in deviceCodeByteArray)
            {
                responceByteDataList.Add(by);
                requestDataByteArray[i++] = by;
            }
            //機能コード
            foreach (var by in Encoding.ASCII.GetBytes(functionCode))
            {
                responceByteDataList.Add(by);
                requestDataByteArray[i++] = by;
            }
            //オプション1
            responceByteDataList.Add(type);
            responceByteDataList.Add(position);
            responceByteDataList.Add(process);

            //データサイズ
            responceByteDataList = responceByteDataList.Concat(BitConverter.GetBytes(dataSize)).ToList();

            //チェックサム
            var checkSum = MdlBaseData.CalcChekSum(responceByteDataList.ToArray());

            var sendRequest = new MdlRequestCommunication(deviceCodeByteArray, functionCode, type, position, process, dataSize, checkSum);



            //送受信
            var recvData = client.Write(sendRequest);

            // Each of the eight data bytes becomes two uppercase hex digits and the first two are
            // dropped, so 01 02 0A 0B 0C 0D 0E 0F gives "0A:0B:0C:0D:0E:0F".
            if (recvData.Param.dataSize == 8)
            {
                List<string> cameraString = new List<string>();
                foreach (byte idByte in recvData.Param.variableData)
                {
                    cameraString.Add(BitConverter.ToString(new byte[] { idByte }));
                }

                cameraString.RemoveAt(0);
                cameraString.RemoveAt(0);

                cameraId = string.Join(":", cameraString);
            }
        }
    }
}
