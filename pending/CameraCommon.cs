// Compile-only placeholder for issue 5's OBSCURAS.Common.CameraCommon (dropped at merge).
namespace OBSCURAS.Common
{
    public class CameraCommon
    {
        public enum GrabStatus { AppUsing, MDLUsing }
    }
}
