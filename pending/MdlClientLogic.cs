// Placeholder (compile-only) for ExternalComm/Data/Logic/MdlClientLogic.cs, brought in by issue 4; dropped at merge.
namespace OBSCURAS.ExternalComm.Data.Logic
{
    public class MdlClientLogic
    {
        public void SendCameraid(MdlClient client, out string cameraId)
        {
            cameraId = null;
        }
    }
}
