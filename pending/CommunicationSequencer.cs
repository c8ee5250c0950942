// Compile-only placeholder for OBSCURAS.ExternalComm.CommunicationSequencer (issue 6). Dropped at merge.
namespace OBSCURAS.ExternalComm
{
    public class CommunicationSequencer
    {
        private static CommunicationSequencer _instance = new CommunicationSequencer();
        public static CommunicationSequencer GetInstance() => _instance;
        public void StartCommCheckTask() { }
        public void StopCommCheckTask() { }
    }
}
