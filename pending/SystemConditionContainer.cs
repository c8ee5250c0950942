// Compile-only placeholder for OBSCURAS.Controllers.SystemConditionContainer (issue 6). Dropped at merge.
namespace OBSCURAS.Controllers
{
    public static class SystemConditionContainer
    {
        public static bool ExistDeviceSetting { get; set; }
        public static bool IsConnectCFX() => false;
        public static bool ValidateTimeOfMdlRecived(bool isUpdate) => false;
        public static bool ExistsCalibrationSize() => false;
    }
}
