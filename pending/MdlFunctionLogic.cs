// Compile-only placeholder for src/ExternalComm/Data/Logic/MdlFunctionLogic.cs (brought into the build by issue 6). Dropped at merge.
namespace OBSCURAS.ExternalComm.Data.Logic
{
    internal class MdlFunctionLogic
    {
        public static void SetTeachingMarkResultData(ushort shootingID, PhotographicResult.TeachingResultCode resultCode, double x_um = 0.0, double y_um = 0.0) { }
        public static void SetDetectEdgeResult(PhotographicResult.DetectEdgeResultSource result) { }
    }
}
