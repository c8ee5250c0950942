// Placeholder (compile-only) for IBackgroundAction of issue 7; dropped at merge.
namespace OBSCURAS.Common.DialogFormAction
{
    public interface IBackgroundAction
    {
        void ExeAction();
    }
}
