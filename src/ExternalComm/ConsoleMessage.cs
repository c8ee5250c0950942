namespace OBSCURAS.ExternalComm
{
    /// <summary>
    /// MessageStocker のキューの要素（メッセージの保持のみ）
    /// </summary>
    public class ConsoleMessage
    {
    }
}
