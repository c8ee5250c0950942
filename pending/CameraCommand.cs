// Placeholder (compile-only) for OBSCURAS.Camera.CameraCommand of issue 5; dropped at merge.
using OBSCURAS.Json;

namespace OBSCURAS.Camera
{
    public class CameraCommand
    {
        private static CameraCommand _instance = new CameraCommand();
        public static bool IsOpend { get; set; }
        public static CameraCommand Getinstance() => _instance;
        public static string[] GetDeviceById(string id) => null;
        public string ConnectCameraId { get; set; }
        public void OpenCamera(CutDevice cutDevice) { }
        public void CloseCamera() { }
        public void SetDefaultGaltenexParameter() { }
        public void SetDefaultCameraParameter() { }
        public void SaveCameraParam(bool flag) { }
        public int GetEnumValue(string name) => 0;
        public double GetFloatValue<T>(string name) => 0;
        public long GetIntegerValue<T>(string name) => 0;
        public void SetEnumParameter(string name, int value) { }
        public double GetEnumAndNumericFloatParmeter(string enumName, string name, int value) => 0;
        public void SetFloatParameter(string name, double value) { }
        public void SetIntegerParameter(string name, long value) { }
    }
}
