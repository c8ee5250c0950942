namespace OBSCURAS.Common
{
    /// <summary>
    /// カメラ共通定義
    /// </summary>
    public class CameraCommon
    {
        /// <summary>
        /// 連続撮影の利用者
        /// </summary>
        public enum GrabStatus
        {
            AppUsing,
            MDLUsing
        }
    }
}
