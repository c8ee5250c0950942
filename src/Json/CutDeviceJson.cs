/*
 * Serves one shared instance whose cut device settings are read from a JSON file on the first
 * GetInstance call and reread by RenewJson. The settings are held statically, so setting
 * CutDeviceRootItem changes what every caller sees.
 */
namespace OBSCURAS.Json
{
    /// <summary>
    /// Reel cut device (一次取り装置)
    /// </summary>
    public sealed class CutDeviceJson
    {
        private CutDeviceJson() { }

        private static readonly CutDeviceJson _CutDeviceJson = new();

        private static readonly Common.Const _Const = new();

        // The actual, auto-generated backing storage
        private static CutDeviceRoot? _CutDeviceRoot { get; set; }

        public CutDeviceRoot CutDeviceRootItem
        {
            get => _CutDeviceRoot;
            set => _CutDeviceRoot = value;
        }

        public static CutDeviceJson GetInstance()
        {
            // ReadJson yields null for a missing or unreadable file, so the next call tries
            // loading again.
            _CutDeviceRoot ??= Utility.ReadJson<CutDeviceRoot>(_Const.FILE_NAME_CUT_DEVICE);
            return _CutDeviceJson;
        }

        /// <summary>
        /// Renew CutDevice Json file
        /// </summary>
        public static void RenewJson()
        {
            _CutDeviceRoot = Utility.ReadJson<CutDeviceRoot>(_Const.FILE_NAME_CUT_DEVICE);
        }
    }
}
