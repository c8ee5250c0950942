namespace OBSCURAS.Utilities
{
    public static class BitUtility
    {
        /// <summary>Sets (on) or clears bit number <paramref name="bit"/> of <paramref name="value"/>.</summary>
        public static void ChangeBit(ref int value, int bit, bool on)
        {
            value = on ? value | (1 << bit) : value & ~(1 << bit);
        }
    }
}
