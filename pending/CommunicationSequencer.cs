// Placeholder (compile-only) for ExternalComm.CommunicationSequencer of issue 6; dropped at merge.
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
