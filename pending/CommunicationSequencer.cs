// Placeholder (compile-only) for CommunicationSequencer (GetInstance().StartCommCheckTask(), DialogFormAction:122); dropped at merge.
namespace OBSCURAS.ExternalComm
{
    public class CommunicationSequencer
    {
        public static CommunicationSequencer GetInstance() => new CommunicationSequencer();
        public void StartCommCheckTask() { }
    }
}
