// Compile-only placeholder for OBSCURAS.Common.CameraCommon (issue 5). Dropped at merge.
namespace OBSCURAS.Common
{
    public class CameraCommon
    {
        public enum GrabStatus { AppUsing, MDLUsing }
    }
}
