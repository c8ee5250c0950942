#pragma warning disable

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute is used to represent the nullability
    /// of reference types in method signatures.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;
        /// <summary>
        /// nullable type constructor
        /// </summary>
        /// <param name="value"></param>
        public NullableAttribute(byte value)
        {
            // A single byte is wrapped in a one-element array so that NullableFlags always has the
            // same shape for both constructors.
            NullableFlags = new[] { value };
        }
        /// <summary>
        /// nullable type constructor
        /// </summary>
        /// <param name="value"></param>
        public NullableAttribute(byte[] value)
        {
            // The array is stored as given, not copied, so later changes by the caller show
            // through.
            NullableFlags = value;
        }
    }
}
