/*
 * Carries a settable CancellationToken to code that checks it later.
 */
using System.Threading;

namespace OBSCURAS.ExternalComm
{
    /// <summary>
    /// 探索を中止するためのトークンを受け渡す
    /// </summary>
    public class TokenTransporter
    {
        public CancellationToken Token { get; set; }
    }
}
