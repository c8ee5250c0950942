// Placeholder (compile-only) for FloatNode / IntegerNode of the Sentech.GenApiDotNET stand-in of issue 5; dropped at merge.
namespace Sentech.GenApiDotNET
{
    public class FloatNode
    {
    }

    public class IntegerNode
    {
    }
}
