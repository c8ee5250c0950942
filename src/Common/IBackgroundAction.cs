/*
 * Single-method contract for work that the waiting screen runs away from the UI thread.
 */
namespace OBSCURAS.Common
{
    /// <summary>
    /// 待機画面の裏で(UIスレッド以外で)実行する処理
    /// </summary>
    public interface IBackgroundAction
    {
        void ExeAction();
    }
}
