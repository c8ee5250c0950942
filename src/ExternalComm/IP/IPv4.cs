/*
 * Picks the local IPv4 address that best matches a camera's address. Each IPv4 address of this
 * host is wrapped in a WeightIPAddress, which scores matches on the first three octets, and the
 * address with the highest score is returned. Any exception is logged, and the loopback address is
 * returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OBSCURAS.Log;

namespace OBSCURAS.ExternalComm.IP
{
    static class IPv4
    {
        #region Public

        /// <summary>
        /// カメラのIPアドレスから最適なIPアドレスを計算
        /// </summary>
        public static IPAddress GetEthernetIPAddress(string cameraIPAddress)
        {
            List<WeightIPAddress> weightIPAddresses = new List<WeightIPAddress>();
            try
            {
                // Left null when no camera address is given, so every local address scores 0.
                IPAddress cameraIP = null;

                // カメラの情報がある場合のみ解析
                if (!string.IsNullOrEmpty(cameraIPAddress))
                {
                    // An unparsable string throws FormatException, which is caught and yields
                    // loopback.
                    cameraIP = IPAddress.Parse(cameraIPAddress);
                }
                var ipAddress = Array.FindAll(Dns.GetHostAddresses(Dns.GetHostName()), ip => ip.AddressFamily == AddressFamily.InterNetwork);

                foreach (var ip in ipAddress)
                {
                    weightIPAddresses.Add(new WeightIPAddress(ip, cameraIP));
                }

                // OrderByDescending is stable, so on equal weights the address listed first by DNS
                // wins. If there are no IPv4 addresses, FirstOrDefault gives null, and reading
                // IPv4 throws, which also ends in loopback.
                return weightIPAddresses.OrderByDescending(x => x.Weight).FirstOrDefault().IPv4;

            }
            catch (Exception ex)
            {
                Loggg.Error(ex.Message);
            }
            return IPAddress.Loopback;
        }

        #endregion
    }

    class WeightIPAddress
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        public WeightIPAddress(IPAddress localIP, IPAddress cameraIP)
        {
            this.Weight = CalulateWeightedIPAddreess(localIP, cameraIP);
            this.IPv4 = localIP;
        }

        /// <summary>
        /// Local IP
        /// </summary>
        public IPAddress IPv4 { set; get; }

        /// <summary>
        /// 重み
        /// </summary>
        public int Weight { set; get; }

        /// <summary>
        /// LocalIPとカメラIP(cameraIPがnullは重み0)で一致するIPアドレスを計測
        /// </summary>
        private int CalulateWeightedIPAddreess(IPAddress localIPAddress, IPAddress cameraIPAddress)
        {
            var localIPBytsArray = localIPAddress.GetAddressBytes();
            byte[] cameraIPBytsArray = null;

            // カメラIPがある場合
            if (cameraIPAddress != null)
            {
                cameraIPBytsArray = cameraIPAddress.GetAddressBytes();
            }

            // 寄与
            int weight = 0;
            // The loop stops before the last octet, so for IPv4 only indices 0 to 2 are compared.
            for (int i = 0; i < localIPBytsArray.Length - 1; i++)
            {
                if (cameraIPBytsArray != null && localIPBytsArray[i] == cameraIPBytsArray[i])
                {
                    if (i == 0 || i == 1)
                    {
                        weight = weight + 4; 
                    }
                    else
                    {
                        weight++;
                    }

                }
            }

            return weight;
        }
    }
}
