// Compile-only placeholder for the MDL TCP server OBSCURAS.ExternalComm.MdlServer (issue 6). Dropped at merge.
namespace OBSCURAS.ExternalComm
{
    public static class MdlServer
    {
        public static bool Start(string ip, int port) => true;
        public static void Stop() { }
    }
}
