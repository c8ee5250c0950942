/*
 * Provides the process settings, namely server IP address and port, the MaxSizeRollBackups count
 * and whether to show edge detection results, held in a static root and stored as ProcSetting.json
 * in the all-users profile folder. GetProcSettingRoot loads the file once; when no root or no
 * ProcSetting section comes back, it builds one from the local IPv4 address and the application
 * setting defaults and saves it at once through WriteJson. WriteJson serializes the held root
 * under a lock and replaces the file with it.
 */
using System.IO;
using OBSCURAS.Log;
using OBSCURAS.Properties;
using System.Net;
using System.Net.Sockets;

namespace OBSCURAS.Json
{
    class ProcSettingJson
    {
        #region field

        private static string FilePath { get; set; } =
            Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, "ProcSetting.json");

        private static readonly object objLock = new object();


        /// <summary>コンテンツ格納クラス</summary>
        public class ProcSettingRoot
        {
            public ProcSetting ProcSetting { get; set; }
        }

        /// <summary> ProcSetting </summary>
        public class ProcSetting
        {
            public string IpAddress { get; set; } = null;
            public int Port { get; set; } = 0;
            public int MaxSizeRollBackups { get; set; } = 0;

            public bool ShowDetectEdgeResult { get; set; } = false;
        }

        private static ProcSettingRoot _ProcSettingRoot { get; set; }

        #endregion

        private ProcSettingJson()
        {
        }

        /// <summary>取得用メソッド</summary>
        /// <returns>システム設定コンテンツ</returns>
        public static ProcSettingRoot GetProcSettingRoot()
        {
            if (_ProcSettingRoot == null)
            {
                if (File.Exists(FilePath))
                {
                    _ProcSettingRoot = Utility.ReadJson<ProcSettingRoot>(FilePath);
                }
                // True when no file was read, the read gave no root, or the root has no
                // ProcSetting section.
                if (_ProcSettingRoot?.ProcSetting == null)
                {
                    var procSetting = new ProcSetting();
                    // These fill-ins run only on the freshly built object, whose initializers make
                    // each test true; a ProcSetting read from the file is returned with its values
                    // as stored, even a Port of 0.
                    if (string.IsNullOrEmpty(procSetting.IpAddress))
                    {
                        procSetting.IpAddress = GetLocalIpAddress();
                    }
                    if (procSetting.Port <= 0)
                    {
                        procSetting.Port = OBSCURAS.Properties.Settings.Default.ServerTcpPort;
                    }
                    if (procSetting.MaxSizeRollBackups <= 0)
                    {
                        procSetting.MaxSizeRollBackups = OBSCURAS.Properties.Settings.Default.MaxSizeRollBackups;
                    }
                    _ProcSettingRoot = new ProcSettingRoot
                    {
                        ProcSetting = procSetting
                    };
                    // Saving here means the next load finds the file and reads these values
                    // instead of generating them again.
                    WriteJson();
                }
            }
            return _ProcSettingRoot;
        }

        /// <summary>程序設定の更新</summary> 
        public static void WriteJson()
        {
            lock (objLock)
            {
                if (_ProcSettingRoot == null)
                {
                    return;
                }
                var str = System.Text.Json.JsonSerializer.Serialize(_ProcSettingRoot);
                if (string.IsNullOrEmpty(str) || str == "null")
                {
                    return;
                }
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
                File.WriteAllText(FilePath, str);
                Loggg.Info("Update setting items");
            }
        }


        /// <summary>
        /// Returns the last IPv4 address found for the host, or the loopback address if the host
        /// has none.
        /// </summary>
        private static string GetLocalIpAddress()
        {
            IPAddress[] ip = Dns.GetHostAddresses(Dns.GetHostName());
            IPAddress ipInfo = null;
            // A later IPv4 entry overwrites an earlier one: for entries A (IPv6), B and C (both
            // IPv4), C is returned.
            foreach (IPAddress address in ip)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipInfo = address;
                }
            }
            return (ipInfo ?? IPAddress.Loopback).ToString();
        }
    }
}
