/*
 * Defines four log severity names: INFO, ERROR, FATAL and DEBUG.
 */
namespace OBSCURAS.Log
{
    /// <summary>
    /// ログレベルの種類
    /// </summary>
    public enum LogLevels
    {
        INFO,
        ERROR,
        FATAL,
        DEBUG
    }
}
