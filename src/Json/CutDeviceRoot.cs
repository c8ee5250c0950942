/*
 * Serializable shape of the cut device list: a root holding any number of CutDevice entries, each
 * with string fields that start empty.
 */
using System;
using System.Collections.Generic;

namespace OBSCURAS.Json
{
    [System.Serializable]
    public class CutDeviceRoot
    {
        /// <summary>
        /// Starts as an empty list, so a newly built root has no entries but is never null.
        /// </summary>
        public List<CutDevice> CutDevice { get; set; } = new System.Collections.Generic.List<CutDevice>();
    }

    [System.Serializable]
    public class CutDevice
    {
        /// <summary>No.</summary>
        public string No { get; set; } = "";
        /// <summary>Input名</summary>
        public string InputName { get; set; } = "";
        /// <summary>デバイス名</summary>
        public string Model { get; set; } = "";

        public string Port { get; set; } = "";
        /// <summary>デバイス名(モデル名)</summary>
        public string DeviceName { get; set; } = "";

        public string IPAddress { get; set; } = "";
    }

}
