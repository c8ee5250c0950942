// Placeholder (compile-only) for MdlClient of issue 4; dropped at merge.
namespace OBSCURAS.ExternalComm
{
    public class MdlClient
    {
        public static MdlClient GetInstance(string ip, int port) => new MdlClient();
        public void Close() { }
    }
}
