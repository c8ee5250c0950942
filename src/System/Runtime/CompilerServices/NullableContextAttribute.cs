namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// This attribute is used to represent the implicit nullability of
    /// reference types in method signatures.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;
        /// <summary>
        /// nullable flag
        /// </summary>
        /// <param name="value"></param>
        public NullableContextAttribute(byte value)
        {
            // A single flag covers the whole annotated type or member.
            Flag = value;
        }
    }
}
