// Compile-only placeholder for issue 5's OBSCURAS.Camera.CameraCommand (dropped at merge).
using OpenCvSharp;

namespace OBSCURAS.Camera
{
    public class CameraCommand
    {
        public static bool IsOpend { get; set; }
        public static bool IsError { get; set; }
        public static bool IsRunning { get; set; }
        public string ConnectCameraId { get; set; }
        private static readonly CameraCommand _instance = new CameraCommand();
        public static CameraCommand Getinstance() { return _instance; }
        public Mat TakeImage(bool isSave) { return null; }
        public void StartGrabTask(Common.CameraCommon.GrabStatus status, int wait) { }
        public void StopGrabTask(Common.CameraCommon.GrabStatus status, int wait) { }
    }
}
