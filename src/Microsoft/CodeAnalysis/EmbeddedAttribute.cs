/*
 * Declares an empty, sealed, internal attribute with no members or usage restrictions.
 */
#pragma warning disable
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
