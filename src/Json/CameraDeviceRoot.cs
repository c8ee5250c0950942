/*
 * Serializable shape of the camera device file: one CameraDevice whose string fields all start
 * empty rather than null.
 */
using System;

namespace OBSCURAS.Json
{
    [System.Serializable]
    public class CameraDeviceRoot
    {
        /// <summary>
        /// Initialized here so a newly constructed root always has a device object to fill.
        /// </summary>
        public CameraDevice CameraDevice { get; set; } = new CameraDevice();
    }

    [System.Serializable]
    public class CameraDevice
    {
        /// <summary>No.</summary>
        public string No { get; set; } = "";
        /// <summary>Input名</summary>
        public string InputName { get; set; } = "";
        /// <summary>デバイス名</summary>
        public string Model { get; set; } = "";
        /// <summary>デバイス名(モデル名)</summary>
        public string DeviceID { get; set; } = "";

        public string IPAddress { get; set; } = "";

    }

}
