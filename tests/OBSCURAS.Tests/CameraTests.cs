using CfxSimulation.communication.commons;
using OBSCURAS.Camera;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.Json;
using OBSCURAS.SetteingFactory;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using static OBSCURAS.Common.CameraCommon;

namespace OBSCURAS.Tests
{
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own frame folder and
        /// never sees another test's files.
        /// </summary>
        private readonly string _images = Path.Combine(Path.GetTempPath(), "obscuras-camera-" + Guid.NewGuid().ToString("N"));
        private readonly CameraCommand _camera = CameraCommand.Getinstance();

        public CameraTests()
        {
            Directory.CreateDirectory(_images);
            // Mat scalars are in BGR order, so the saved pixel is blue 10, green 20, red 30; PNG
            // keeps these bytes unchanged, and OpenCameraAndTakeImage expects exactly them back.
            using (var frame = new Mat(24, 32, MatType.CV_8UC3, new Scalar(10, 20, 30)))
            {
                frame.SaveImage(Path.Combine(_images, "a.png"));
            }
            Environment.SetEnvironmentVariable("OBSCURAS_CAMERA_IMAGES", _images);
            Environment.SetEnvironmentVariable("OBSCURAS_CAMERA_ID", null);
            Environment.SetEnvironmentVariable("OBSCURAS_CAMERA_IP", null);
        }

        public void Dispose()
        {
            // The camera is closed before its frame folder goes; the recursive delete also removes
            // the image files.
            _camera.CloseCamera();
            Directory.Delete(_images, true);
        }

        /// <summary>Opens the camera at the address CameraDevice.json gives (UseCameraConfig).</summary>
        private void Open(string ipAddress)
        {
            // Closing first lets each test open the camera afresh even when an earlier test left
            // it open.
            _camera.CloseCamera();
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            // The flag is written both to the settings file and to the already loaded AppSetting
            // root, so it holds whichever of the two is read.
            File.WriteAllText(Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.SETTINGFILE_NAME), "{\"AppSetting\":{\"UseCameraConfig\":true}}");
            AppSettingJson.GetAppSettingRoot().AppSetting.UseCameraConfig = true;
            Utility.WriteJson(new CameraDeviceRoot { CameraDevice = { IPAddress = ipAddress } }, new Const().FILE_NAME_CAMERA_DEVICE);
            // CameraDeviceJson is renewed after the write so that the address just written is the
            // one in effect.
            CameraDeviceJson.RenewJson();
            // Null passes no cutting device, because here the address comes from
            // CameraDevice.json.
            _camera.OpenCamera(null);
        }

        [Fact]
        public void OpenCameraAndTakeImage()
        {
            Open("127.0.0.1");
            Assert.True(CameraCommand.IsOpend);
            Assert.Equal("00:11:22:33:44:55", _camera.ConnectCameraId);
            // The frame is the 32x24 a.png, so Size is width 32 and height 24, and the pixel at
            // row 5, column 5 is the BGR value written in the constructor.
            using var image = _camera.TakeImage(false);
            Assert.Equal(new Size(32, 24), image.Size());
            Assert.Equal(new Vec3b(10, 20, 30), image.At<Vec3b>(5, 5));
        }

        [Fact]
        public void GrabTaskRunsUntilItsLastUserStops()
        {
            Open("127.0.0.1");
            // The app and MDL users both start the same grab task, and each stop removes only its
            // own user.
            _camera.StartGrabTask(GrabStatus.AppUsing, 0);
            _camera.StartGrabTask(GrabStatus.MDLUsing, 0);
            Assert.NotNull(_camera.TakeImageReturnNull(true));
            // After the app user stops, the MDL user still holds the task, so it keeps running and
            // frames still come.
            _camera.StopGrabTask(GrabStatus.AppUsing, 100);
            Assert.True(CameraCommand.IsRunning);
            Assert.NotNull(_camera.TakeImageReturnNull(true));
            // The stop of the last user ends the task.
            _camera.StopGrabTask(GrabStatus.MDLUsing, 100);
            Assert.False(CameraCommand.IsRunning);
        }

        [Fact]
        public void FailedGrabReturnsNullAndSetsGrabError()
        {
            Open("127.0.0.1");
            File.Delete(Path.Combine(_images, "a.png"));
            _camera.StartGrabTask(GrabStatus.AppUsing, 0);
            // The flag starts clear, so the true asserted later comes from this failed grab.
            Assert.False(FlagContainer.IsGrabError);
            Assert.Null(_camera.TakeImageReturnNull(true));
            Assert.True(FlagContainer.IsGrabError);
            Assert.True(CameraCommand.IsError);
        }

        [Fact]
        public void ParametersReadBackAndUserSetsRestoreThem()
        {
            Open("127.0.0.1");
            _camera.SetEnumParameter("ExposureAuto", 2);
            Assert.Equal(2, _camera.GetEnumValue("ExposureAuto"));
            _camera.SaveCameraParam(false);
            _camera.SetEnumParameter("ExposureAuto", 1);
            // The asserts require this call to load the saved set, which brings back 2 over the 1
            // just set.
            _camera.SetDefaultGaltenexParameter();
            Assert.Equal(2, _camera.GetEnumValue("ExposureAuto"));
            _camera.SetDefaultCameraParameter();
            Assert.Equal(0, _camera.GetEnumValue("ExposureAuto"));
        }

        [Fact]
        public void NoCameraAtTheAddressLeavesItClosed()
        {
            Open("127.0.0.2");
            Assert.False(CameraCommand.IsOpend);
            Assert.Null(_camera.ConnectCameraId);
        }

        /// <summary>An exposure entered on the camera setting screen reaches the camera.</summary>
        [Fact]
        public void CameraSettingScreenWritesExposureToCamera()
        {
            Open("127.0.0.1");
            // The screen comes from its instance property, and its exposure box is reached by
            // reflection on the private field nudExposureTime, so renaming that field breaks this
            // test.
            var form = Forms.CameraSettingForm.GetCameraSettingFormInstance;
            form.Show();
            var exposure = (System.Windows.Forms.NumericUpDown)typeof(Forms.CameraSettingForm)
                .GetField("nudExposureTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            // Only the control's Value changes, so the assert requires the screen to pass the
            // value to ExposureTime with no other action.
            exposure.Value = 20000;
            form.Dispose();
            Assert.Equal(20000, _camera.GetFloatValue<Sentech.GenApiDotNET.FloatNode>("ExposureTime"));
        }

        /// <summary>
        /// Closing the adjustment screen with "New condition" selected and no stored preset writes
        /// Default into the camera's ApiCondition file and stops the screen's capture.
        /// </summary>
        [Fact]
        public void AdjustmentScreenClosedOnNewConditionSavesDefaultAndStopsCapture()
        {
            using (var frame = new Mat(600, 800, MatType.CV_8UC3, Scalar.White))
            {
                Cv2.Rectangle(frame, new Rect(300, 200, 200, 200), Scalar.Black, -1);
                frame.SaveImage(Path.Combine(_images, "a.png"));
            }
            Open("127.0.0.1");
            var cnst = new Const();
            Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION);
            // The test expects the file name to be the camera ID 00:11:22:33:44:55 with its colons
            // turned to underscores; deleting the file leaves no stored preset.
            string file = Path.Combine(Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_API_CONDITION).FullName, "00_11_22_33_44_55.json");
            File.Delete(file);
            // A registered cutting device whose model is listed, as the screen needs for its rotation.
            File.WriteAllText(cnst.FILE_NAME_MODEL_LIST, "{\"Model\":[{\"ModelID\":1,\"ModelName\":\"M1\",\"MountAngle\":0}]}");
            // The one cut device has model M1, which the model list written above gives MountAngle
            // 0.
            Utility.WriteJson(new CutDeviceRoot { CutDevice = { new CutDevice { Model = "M1" } } }, cnst.FILE_NAME_CUT_DEVICE);
            ModelJson.RenewJson();
            CutDeviceJson.RenewJson();
            // The condition root is set in memory with CalibrationSize 40, which matches the 40 um
            // pixel size set next.
            ApiConditionJson._ApiConditionRoot = new ApiConditionJson.ApiConditionRoot { ApiCondition = { CalibrationSize = 40 } };
            Calibration.PixelData.GetInstance().OnePixelSize_um = 40;
            var form = Forms.SimpleAdjustmentForm.GetSimpleAdjustmentFormInstance();
            form.Show();
            // Finds a control by name anywhere under the form and takes the first match; a name
            // that is not there makes the [0] index throw.
            var find = (string name) => form.Controls.Find(name, true)[0];
            ((System.Windows.Forms.Button)find("btnGrab")).PerformClick();
            // Clicking btnGrab starts the screen's capture, and pumping messages lets the first
            // frame reach pbxCaputure.
            Pump(() => ((System.Windows.Forms.PictureBox)find("pbxCaputure")).Image != null);
            ((System.Windows.Forms.ComboBox)find("cbxCondition")).SelectedIndex = 1;
            // After the close the capture must stop; the pump waits up to 5 s for that before the
            // assert checks it.
            form.Close();
            Pump(() => !CameraCommand.IsRunning);
            Assert.False(CameraCommand.IsRunning);
            // The file is read back from disk, so the assert checks what was written there rather
            // than the root cached in memory.
            var saved = Utility.ReadJson<ApiConditionJson.ApiConditionRoot>(file);
            Assert.Equal(Properties.Resources.ConditionDefault, saved.ApiCondition.SelectedConditionFileName);
        }

        [Fact]
        public void CalibrationSizeSavedBeforeLoadKeepsTheCameraConditions()
        {
            Open("127.0.0.1");
            // This is the same ID-based file name as in the adjustment-screen test.
            string file = Path.Combine(Directory.CreateDirectory(new Const().DEFAULT_DIRECTORY_OUTPUT_API_CONDITION).FullName, "00_11_22_33_44_55.json");
            // Besides the calibration size, the file holds other conditions: file name A and
            // detection mode 1.
            File.WriteAllText(file, "{\"ApiCondition\":{\"CalibrationSize\":40,\"SelectedConditionFileName\":\"A\",\"DetectionMode\":1}}");
            // With the cached root cleared, the assert requires WriteCalibrationSize to read the
            // file first and keep A and 1 instead of writing defaults.
            ApiConditionJson._ApiConditionRoot = null;
            // The new pixel size, 20 um, is what must land in CalibrationSize, in place of 40.
            Calibration.PixelData.GetInstance().OnePixelSize_um = 20;
            ApiConditionJson.WriteCalibrationSize();
            var saved = Utility.ReadJson<ApiConditionJson.ApiConditionRoot>(file).ApiCondition;
            Assert.Equal((20.0, "A", 1), (saved.CalibrationSize, saved.SelectedConditionFileName, saved.DetectionMode));
        }

        /// <summary>
        /// With no cutting device registered the adjustment screen still shows its capture, and a
        /// capture stopped and started again at once keeps running.
        /// </summary>
        [Fact]
        public void AdjustmentScreenCapturesWithoutCutDeviceAndAfterQuickRestart()
        {
            Open("127.0.0.1");
            var cnst = new Const();
            Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_SIMPLE_ADJUSTMENT_CONDITION);
            Directory.CreateDirectory(cnst.DEFAULT_DIRECTORY_OUTPUT_API_CONDITION);
            // With the cut device file gone and the list renewed, the screen has no device at all
            // and must still show frames.
            File.Delete(cnst.FILE_NAME_CUT_DEVICE);
            CutDeviceJson.RenewJson();
            ApiConditionJson._ApiConditionRoot = new ApiConditionJson.ApiConditionRoot { ApiCondition = { CalibrationSize = 40 } };
            var form = Forms.SimpleAdjustmentForm.GetSimpleAdjustmentFormInstance();
            form.Show();
            var grab = (System.Windows.Forms.Button)form.Controls.Find("btnGrab", true)[0];
            var picture = (System.Windows.Forms.PictureBox)form.Controls.Find("pbxCaputure", true)[0];
            grab.PerformClick();
            Pump(() => picture.Image != null);
            Assert.NotNull(picture.Image);
            // The running capture task is read by reflection on the private property
            // _ContinuousGrabTask before the restart.
            var first = (Task)typeof(Forms.SimpleAdjustmentForm).GetProperty("_ContinuousGrabTask", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
            // The two clicks stop the capture and then restart it at once; the first task must
            // still finish.
            grab.PerformClick();
            grab.PerformClick();
            Pump(() => first.IsCompleted);
            // Clearing the picture makes the next pump wait for a frame from the restarted capture
            // instead of one from before.
            picture.Image = null;
            Pump(() => picture.Image != null);
            Assert.NotNull(picture.Image);
            form.Close();
            // Waits for the grab to stop after the close; no assert follows.
            Pump(() => !CameraCommand.IsRunning);
        }

        /// <summary>Runs the screen's message loop until the condition holds, 5 s at most.</summary>
        private static void Pump(Func<bool> done)
        {
            // The deadline is checked only between DoEvents calls, and on timeout the loop just
            // ends, so a failure shows in the caller's assert.
            var until = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < until)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// The configured cutting device is found in the host's list, answers IST with the camera's
        /// ID, and the camera at that ID's address opens; a device port that is not a number opens nothing.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenCameraThroughCuttingDevice(bool numericPort)
        {
            _camera.CloseCamera();
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            // UseCameraConfig is false in both the file and the loaded root, so the camera is
            // found through the cutting device passed to OpenCamera.
            File.WriteAllText(Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.SETTINGFILE_NAME), "{\"AppSetting\":{\"UseCameraConfig\":false}}");
            AppSettingJson.GetAppSettingRoot().AppSetting.UseCameraConfig = false;
            // Port 0 gives each listener a free port: host plays the host's device list and device
            // plays the cutter.
            var host = new TcpListener(IPAddress.Loopback, 0);
            var device = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            device.Start();
            // CfxPort points the device-list query at the host listener.
            Properties.Settings.Default["CfxPort"] = ((IPEndPoint)host.LocalEndpoint).Port;
            var root = new CutDeviceRoot();
            // The port 50x, which is not a number, is the case where nothing may open.
            root.CutDevice.Add(new CutDevice { Model = "CUTTER", DeviceName = "CUTTER-1", Port = numericPort ? ((IPEndPoint)device.LocalEndpoint).Port.ToString() : "50x" });
            Utility.WriteJson(root, new Const().FILE_NAME_CUT_DEVICE);
            CutDeviceJson.RenewJson();
            Task.Run(() =>
            {
                // Every connection gets the same list, so any number of list queries is answered.
                while (true)
                {
                    using var client = host.AcceptTcpClient();
                    StreamUtility.Write(client.GetStream(), new List<ConnectCutDevice> { new ConnectCutDevice { ModelName = "CUTTER", DeviceName = "CUTTER-1", IPAddress = "127.0.0.1" } });
                }
            });
            Task.Run(() =>
            {
                using var client = device.AcceptTcpClient();
                // Reads the 12-byte IST request, whose bytes CutterLinkTests checks, before
                // replying.
                client.GetStream().Read(new byte[12], 0, 12);
                var reply = new MdlBaseData { DeviceCode = new byte[] { 0xff, 0xff, 0xff }, FunctionCode = "IST" };
                reply.Param.type = 10;
                reply.Param.dataSize = 8;
                reply.Param.variableData = new byte[] { 0, 0, 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
                byte[] bytes = reply.MakeMdlMessage();
                client.GetStream().Write(bytes, 0, bytes.Length);
            });
            _camera.OpenCamera(CutDeviceSettingsFactory.GetCutDevice());
            host.Stop();
            device.Stop();
            // With 50x no camera opens and no ID is kept.
            Assert.Equal(numericPort, CameraCommand.IsOpend);
            Assert.Equal(numericPort ? "00:11:22:33:44:55" : null, _camera.ConnectCameraId);
        }
    }
}
