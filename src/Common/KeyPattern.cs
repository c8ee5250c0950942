namespace OBSCURAS.Common
{
    /// <summary>
    /// キーマークのパターン (PatternID 1～8 と同じ番号)
    /// </summary>
    internal enum KeyPattern
    {
        /// <summary>
        /// 外側左下
        /// </summary>
        Pattern1 = 1,
        /// <summary>
        /// 外側右下
        /// </summary>
        Pattern2 = 2,
        /// <summary>
        /// 外側左上
        /// </summary>
        Pattern3 = 3,
        /// <summary>
        /// 外側右上
        /// </summary>
        Pattern4 = 4,
        /// <summary>
        /// 内側左下
        /// </summary>
        Pattern5 = 5,
        /// <summary>
        /// 内側右下
        /// </summary>
        Pattern6 = 6,
        /// <summary>
        /// 内側左上
        /// </summary>
        Pattern7 = 7,
        /// <summary>
        /// 内側右上
        /// </summary>
        Pattern8 = 8
    }
}
