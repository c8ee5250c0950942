// Compile-only placeholder for issue 4's OBSCURAS.ExternalComm.MdlClient (dropped at merge).
using OBSCURAS.ExternalComm.Data.Request;

namespace OBSCURAS.ExternalComm
{
    public class MdlClient
    {
        public static MdlClient GetInstance(string ip, int port) { return new MdlClient(); }
        internal MdlRequestBase Write(MdlRequestCommunication request) { return new MdlRequestBase(); }
        public void Close() { }
    }
}
