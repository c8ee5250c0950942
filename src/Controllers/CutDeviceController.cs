using CfxSimulation.communication.commons;
using OBSCURAS.Log;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace OBSCURAS.Controllers
{
    /// <summary>
    /// カット機のホスト(CFX)に接続中のデバイスを問い合わせる
    /// </summary>
    internal class CutDeviceController
    {
        private const int TIMEOUT_MILLISECONDS = 3000;

        /// <summary>
        /// 接続中のデバイス一覧を取得する。On connecting, the host writes the list framed by
        /// StreamUtility; null when the host cannot be reached or its reply cannot be read.
        /// </summary>
        public List<ConnectCutDevice> GetDeviceList()
        {
            try
            {
                using (TcpClient client = new TcpClient(Properties.Settings.Default.CfxIpAddress, Properties.Settings.Default.CfxPort))
                {
                    client.ReceiveTimeout = TIMEOUT_MILLISECONDS;
                    return StreamUtility.Read<List<ConnectCutDevice>>(client.GetStream());
                }
            }
            catch (Exception ex)
            {
                Loggg.ExceptionError("GetDeviceList error", ex);
                return null;
            }
        }
    }
}
