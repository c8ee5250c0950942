// Placeholder for Controllers.CutDeviceController of issue 4; dropped at merge. Returns one device, for the tests.
using System.Collections.Generic;

namespace OBSCURAS.Controllers
{
    internal class CutDeviceController
    {
        public List<ConnectCutDevice> GetDeviceList()
        {
            return new List<ConnectCutDevice> { new ConnectCutDevice { ModelName = "M1", DeviceName = "CFX-01", OutputPort = "5000", IPAddress = "127.0.0.1" } };
        }
    }
}
