/*
 * Serves one request from an open stream. It reads up to 512 bytes and parses them into a request,
 * then validates it and picks a logic class by function code before writing one reply. Validation
 * returns 10 when every check passes, or the code of the first failed check (20 to 36). Any code
 * other than 10 goes to the base logic instead of a function-specific one. The reply is built on a
 * separate task under a three-second token, and a shared flag lets only the first of the logic's
 * reply or the code 37 timeout reply reach the stream. A static console message queue that can be
 * cleared sits alongside.
 */
using OBSCURAS.ExternalComm.Data;
using OBSCURAS.ExternalComm.Data.Logic;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;
using OBSCURAS.Log;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace OBSCURAS.ExternalComm
{
    internal class MdlCommandSwitcher
    {
        /// <summary>
        /// Budget for producing the reply; once it passes, the caller gets code 37 instead of the
        /// logic's reply, and a reply the logic makes later is not sent.
        /// </summary>
        private const int TIMEOUT_MILLISECONDS = 3000;
        /// <summary>
        /// The request is read with a single call into a buffer of this size, and the full buffer,
        /// zero padding included, is parsed and logged.
        /// </summary>
        private const int MESSAGE_LENGTH_MAX = 512;
        /// <summary>
        /// Bytes before the variable data. The checksum covers these bytes plus dataSize data
        /// bytes, and dataSize must fit in what follows them.
        /// </summary>
        private const int MESSAGE_HEADER_LENGTH = 11;

        /// <summary>
        /// Returns without writing anything when the read gets zero bytes. The client and stream
        /// are not closed here, so the caller keeps ownership of both.
        /// </summary>
        public static void Call(TcpClient client, NetworkStream stream)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // The three seconds start before the blocking read, so time spent waiting for data
            // counts against the budget.
            cancellationTokenSource.CancelAfter(TIMEOUT_MILLISECONDS);
            byte[] byteBuff = new byte[MESSAGE_LENGTH_MAX];
            int readLength = stream.Read(byteBuff, 0, byteBuff.Length);

            // Zero bytes means the peer closed the connection, so nothing is logged or answered.
            if (readLength == 0)
            {
                return;
            }

            Loggg.Info(string.Format("request received.(length={0}, message={1})", byteBuff.Length, BitConverter.ToString(byteBuff)));
            // Recorded before validation, so the receive time is updated even for requests that
            // are later rejected.
            Controllers.SystemConditionContainer.UpdateLastMdlRecived();
            MdlRequestBase reqCommand = new MdlRequestBase(byteBuff);
            // Set by whichever reply is written first, the logic's or the code 37 one; the other
            // is then not written, so the stream carries one reply per request.
            int replied = 0;

            try
            {
                // Only the wait is bounded by the token; the handler keeps running after a timeout,
                // but its reply is dropped once the code 37 reply has been written.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        MdlResponseBaseData responseData = GetResponseObject(reqCommand);

                        byte[] responseByte = responseData.MakeMdlMessage();
                        // Exchange sets the flag and returns its old value, so only the first
                        // writer sees 0.
                        if (Interlocked.Exchange(ref replied, 1) == 0)
                        {
                            stream.Write(responseByte, 0, responseByte.Length);
                            Loggg.Info(string.Format("Write end.(length={0}, message={1})", responseByte.Length, BitConverter.ToString(responseByte)));
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception here is only logged. The task still completes normally, so
                        // Wait returns without a timeout and the peer gets no reply at all.
                        Loggg.ExceptionError("reply error.", e);
                    }

                }, cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // The timeout reply echoes the request's device code, function code, position,
                // process and data size, with result code 37.
                MdlResponseBaseData responseData = new MdlResponseBaseData(reqCommand.DeviceCode, reqCommand.FunctionCode, 37, reqCommand.Param.position, reqCommand.Param.process, reqCommand.Param.dataSize);
                byte[] responseByte = responseData.MakeMdlMessage();
                if (Interlocked.Exchange(ref replied, 1) == 0)
                {
                    stream.Write(responseByte, 0, responseByte.Length);
                }
            }
        }

        /// <summary>
        /// Rebuilds the parsed request as the subclass for its function code; any other code gets a
        /// new MdlRequestBase built from it.
        /// </summary>
        private static MdlRequestBase GetRequestObject(MdlRequestBase req)
        {
            MdlRequestBase result;
            switch (req.FunctionCode)
            {
                case "I26":
                    result = new MdlRequestGetInformation(req);
                    break;
                case "F26":
                    result = new MdlRequestFunction(req);
                    break;
                case "O26":
                    result = new MdlRequestOther(req);
                    break;
                default:
                    result = new MdlRequestBase(req);
                    break;
            }
            return result;
        }

        #region メッセージ判定
        /// <summary>
        /// 受信したメッセージに対する応答オブジェクトを返す。
        /// </summary>
        /// <param name="baseReq"></param>
        /// <returns>応答オブジェクト</returns>
        private static MdlResponseBaseData GetResponseObject(MdlRequestBase baseReq)
        {
            //まず受信データの入力チェック
            byte resultCode = ValidateRecvMessage(baseReq);

            //入力チェックがOKならロジックを実行(validーがNG以外はデータチェックはしない)
            MdlBaseLogic logic = null;
            // A failed check skips rebuilding the request, and the error code is handed to the
            // base logic with the original request.
            if (resultCode != 10)
            {
                logic = new MdlBaseLogic(baseReq, resultCode);
            }
            else
            {
                //精査した情報からモデルを作りなおす
                MdlRequestBase request = GetRequestObject(baseReq);

                // The rebuilt request is checked for a data error again; the base request passed
                // that check in validation. A failure still yields code 36, with the base logic
                // built from the original request.
                if (request.IsDataError)
                {
                    resultCode = 36;
                    Loggg.Error("param invalid. 'data error.'");
                    logic = new MdlBaseLogic(baseReq, resultCode);
                }
                else
                {
                    switch (request.FunctionCode)
                    {
                        case "I26":
                            logic = new MdlGetStatusLogic(request, resultCode);
                            break;
                        case "F26":
                            logic = new MdlFunctionLogic(request, resultCode);
                            break;
                        case "O26":
                            logic = new MdlOtherLogic(request, resultCode);
                            break;
                        default:
                            logic = new MdlBaseLogic(request, resultCode);
                            break;
                    }
                }
            }

            //ロジック実行
            try
            {
                // A failure in Execute is only logged, and the response is still created from the
                // logic afterwards, so the caller gets a reply either way.
                logic.Execute();
            }
            catch (Exception e)
            {
                Loggg.ExceptionError("execute error.", e);
            }

            //レスポンス作成
            return logic.CreateResponse();
        }

        /// <summary>
        /// 受信したメッセージが正常かチェック
        /// </summary>
        /// <param name="reqData"></param>
        /// <returns>正常なら 10 異常があれば対応するコード</returns>
        private static byte ValidateRecvMessage(MdlRequestBase reqData)
        {
            // Checks run in a fixed order and the first failure decides the code; for example, a
            // bad checksum returns 20 even if the device code is also wrong.
            byte resultCode = 10;

            // Checked first and returned at once, because the checksum copy below needs 11 +
            // dataSize received bytes. For example, with 20 bytes received, dataSize may be 0 to
            // 9.
            if (reqData.Param.dataSize < 0 || reqData.Param.dataSize > reqData.RecvLineByteArray.Length - MESSAGE_HEADER_LENGTH) //データ長さ範囲チェック
            {
                Loggg.Error(string.Format("param invalid. 'data size error.({0},{1})'", reqData.RecvLineByteArray.Length, reqData.Param.dataSize));
                return 35;
            }

            byte[] checkSumTargetByte = new byte[MESSAGE_HEADER_LENGTH + reqData.Param.dataSize];
            // The size factor is 1 for a byte array, so exactly the header and data bytes are
            // copied.
            Buffer.BlockCopy(reqData.RecvLineByteArray, 0, checkSumTargetByte, 0, checkSumTargetByte.Length * Marshal.SizeOf(reqData.RecvLineByteArray.GetType().GetElementType()));

            // The checksum is computed over the header plus the declared data and compared with
            // the one carried in the request.
            if (reqData.CheckSum != MdlBaseData.CalcChekSum(checkSumTargetByte)) //チェックサムのチェック
            {
                Loggg.Error("param invalid. 'check sum'");
                resultCode = 20;
            }
            else if (!MdlCommandConst.DeviceCodes.Any(code => code.SequenceEqual(reqData.DeviceCode))) //デバイスコードチェック
            {
                Loggg.Error(string.Format("param invalid. 'device code error.{0}'", BitConverter.ToString(reqData.DeviceCode)));
                resultCode = 30;
            }
            else if (!MdlCommandConst.FUNCTION_CODES.Contains(reqData.FunctionCode))//機能コードチェック
            {
                Loggg.Error("param invalid. 'function code error." + reqData.FunctionCode + "'");

                resultCode = 31;
            }
            else if (reqData.Param.type != 1)//種別チェック
            {
                Loggg.Error(string.Format("param invalid. 'type error.{0}'", reqData.Param.type));
                resultCode = 32;
            }
            else if (1 > reqData.Param.position || reqData.Param.position > 255) //位置情報チェック
            {
                Loggg.Error(string.Format("param invalid. 'position error.{0}'", reqData.Param.position));

                resultCode = 33;
            }
            else if (1 > reqData.Param.process || reqData.Param.process > 9) //工程情報チェック（F26: 1～7、O26: 1～9）
            {
                Loggg.Error(string.Format("param invalid. 'process error.{0}'", reqData.Param.process));

                resultCode = 34;
            }
            else if (reqData.Param.dataSize != reqData.Param.variableData.Length) //データ長さチェック
            {
                Loggg.Error(string.Format("param invalid. 'data size error.({0},{1})'", reqData.Param.variableData.Length, reqData.Param.dataSize));
                resultCode = 35;
            }
            else if (reqData.IsDataError)
            {
                Loggg.Error("param invalid. 'data error.'");
                resultCode = 36;
            }

            return resultCode;
        }
        #endregion

    }

    /// <summary>
    /// Holds one process-wide queue of console messages; Clear empties it in place.
    /// </summary>
    public static class MessageStocker
    {
        private static Queue<ConsoleMessage> csonsoleMessageQueue = new Queue<ConsoleMessage>();
        public static void Clear()
        {
            csonsoleMessageQueue.Clear();
        }
    }
}
