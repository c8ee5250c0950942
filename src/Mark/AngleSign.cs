namespace OBSCURAS.Mark
{
    /// <summary>
    /// 角度副号の値
    /// </summary>
    internal enum AngleSign
    {
        /// <summary>
        /// ゼロ
        /// </summary>
        Zero,
        /// <summary>
        /// プラス
        /// </summary>
        Positive,
        /// <summary>
        /// マイナス
        /// </summary>
        Negative
    }
}
