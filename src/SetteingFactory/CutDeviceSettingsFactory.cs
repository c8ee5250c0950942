/*
 * Builds a CutDevice from the first entry in the cut device JSON settings. It copies the name,
 * model and port, then takes the IP address from the connected device whose model and name both
 * match. Any failure gives null: settings missing or empty, or no matching connected device. Each
 * call builds a fresh object and runs a new device search. A static lock makes concurrent callers
 * take turns.
 */
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Json;
using OBSCURAS.Log;
using System.Collections.Generic;

namespace OBSCURAS.SetteingFactory
{
    /// <summary>
    /// カット機デバイス情報のFactoryクラス
    /// </summary>
    public class CutDeviceSettingsFactory
    {
        /// <summary>
        /// One lock shared by every caller of GetCutDevice, so only one device search runs at a
        /// time.
        /// </summary>
        private static readonly object objLock = new object();

        /// <summary>
        /// Returns null when settings are absent or no connected device matches.
        /// </summary>
        public static CutDevice GetCutDevice()
        {
            CutDevice _cudDevice = null;

            //ロックオブジェクトを取得
            lock (objLock)
            {
                _cudDevice = CreateDeviceSetting();
            };

            return _cudDevice;
        }

        /// <summary>
        /// カット機デバイスSetting
        /// </summary>
        private static CutDevice CreateDeviceSetting()
        {
            CutDevice _cudDevice = new CutDevice();
            // The null-conditional covers a missing JSON instance the same way as missing or empty
            // entries.
            CutDeviceRoot _cutDeviceRoot = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
            if (_cutDeviceRoot == null || _cutDeviceRoot.CutDevice == null || _cutDeviceRoot.CutDevice.Count <= 0)
            {
                Loggg.Error("Please check device settings.");
                return null;
            }

            //ファイルから読み込んだ値
            CutDevice _readCutDevice = _cutDeviceRoot.CutDevice[0];
            // Only entry [0] is read; any further entries are ignored.
            _cudDevice.DeviceName = _readCutDevice.DeviceName;
            _cudDevice.Model = _readCutDevice.Model;
            _cudDevice.Port = _readCutDevice.Port;

            //カット機のIP設定する
            _cudDevice.IPAddress = SearcIpAddress(_readCutDevice);
            // The IP comes only from the device search, never from the file. A failed match is
            // returned as null here without a log entry.
            if (_cudDevice.IPAddress == null)
            {
                return null;
            }

            return _cudDevice;
        }

        /// <summary>
        /// カット機のIP設定する
        /// </summary>
        private static string SearcIpAddress(CutDevice CutDevice)
        {
            string _IPAddress = null;

            // A null argument falls back to the first settings entry, with the same checks as
            // CreateDeviceSetting.
            if (CutDevice == null)
            {
                CutDeviceRoot _cutDeviceRoot = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
                if (_cutDeviceRoot == null || _cutDeviceRoot.CutDevice == null || _cutDeviceRoot.CutDevice.Count <= 0)
                {
                    Loggg.Error("Please check device settings.");
                    return null;
                }
                CutDevice = _cutDeviceRoot.CutDevice[0];
            }

            //カット機のデバイスを検索
            CutDeviceController _cutDevcont = new CutDeviceController();
            // A null device list is handled like an empty one and leaves the address null.
            List<ConnectCutDevice> _connectCutDevicex = _cutDevcont.GetDeviceList();
            if(_connectCutDevicex != null)
            {
                foreach (ConnectCutDevice _item in _connectCutDevicex)
                {
                    // 接続しているデバイス
                    if (_item.ModelName == CutDevice.Model && _item.DeviceName == CutDevice.DeviceName)
                    {
                        //カット機IPアドレス取得
                        _IPAddress = _item.IPAddress;
                        // The first match wins. If two connected devices share model and name, the
                        // earlier one's address is used.
                        break;
                    }
                }
            }

            // Stays null when nothing matched.
            return _IPAddress;
        }
    }
}
