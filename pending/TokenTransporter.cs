// Placeholder (compile-only) for TokenTransporter of issue 4; dropped at merge.
using System.Threading;

namespace OBSCURAS.ExternalComm
{
    public class TokenTransporter
    {
        public CancellationToken Token { get; set; }
    }
}
