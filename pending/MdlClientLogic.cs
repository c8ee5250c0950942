// Placeholder (compile-only) for MdlClientLogic of issue 4 (src/ExternalComm/Data/Logic/MdlClientLogic.cs); dropped at merge.
namespace OBSCURAS.ExternalComm.Data.Logic
{
    public class MdlClientLogic
    {
        public void SendCameraid(MdlClient client, out string cameraId) { cameraId = null; }
    }
}
