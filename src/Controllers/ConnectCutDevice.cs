namespace OBSCURAS.Controllers
{
    /// <summary>
    /// Plain holder of connection settings as strings, with no parsing or checks.
    /// </summary>
    internal class ConnectCutDevice
    {
        public string ModelName { get; set; }
        /// <summary>
        /// カメラ名を読み込む
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// port番号を読み込む
        /// </summary>
        public string OutputPort { get; set; }
        /// <summary>
        /// IPアドレスを読み込む
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// カメラIDを読み込む
        /// </summary>
        public string CameraId { get; set; }
    }
}
