// Compile-only placeholder for OBSCURAS.Camera.CameraCommand (issue 5). Dropped at merge.
using OpenCvSharp;
using static OBSCURAS.Common.CameraCommon;

namespace OBSCURAS.Camera
{
    public class CameraCommand
    {
        private static CameraCommand _instance = new CameraCommand();
        public static CameraCommand Getinstance() => _instance;
        public static bool IsOpend { get; set; }
        public static bool IsError { get; set; }
        public static bool IsRunning { get; set; }
        public string ConnectCameraId { get; set; }
        public void OpenCamera(OBSCURAS.Json.CutDevice cutDevice) { }
        public void ReOpenCamera() { }
        public void CloseCamera() { }
        public void StartGrabTask(GrabStatus status, int wait) { }
        public void StopGrabTask(GrabStatus status, int wait) { }
        public Mat TakeImageReturnNull(bool isColor) => null;
    }
}
