// Compile-only placeholder for issue 4's OBSCURAS.Controllers.CutDeviceController (dropped at merge).
using System.Collections.Generic;

namespace OBSCURAS.Controllers
{
    internal class CutDeviceController
    {
        public List<ConnectCutDevice> GetDeviceList() { return null; }
    }
}
