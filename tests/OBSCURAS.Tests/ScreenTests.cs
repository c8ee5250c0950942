/*
 * Drives the settings and information screens the way a user would. Each test opens a form through
 * its instance getter, fills controls found by name and clicks with PerformClick. It then checks
 * the JSON file or control the form updated. The constructor runs before every test and creates
 * the data folder those files live in.
 */
using CfxSimulation.communication.commons;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.Forms;
using OBSCURAS.Json;
using OBSCURAS.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace OBSCURAS.Tests
{
    public class ScreenTests
    {
        // The program's start creates the data folder.
        public ScreenTests() => Directory.CreateDirectory(ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER);

        /// <summary>
        /// Searches nested controls too and takes the first match; a missing name throws instead of
        /// returning null.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        [Fact]
        public void CuttingDeviceRegistersListedDevice()
        {
            var cnst = new Const();
            // The model list names model 1 as M1, the model the fake host's device reports.
            File.WriteAllText(cnst.FILE_NAME_MODEL_LIST, "{\"Model\":[{\"ModelID\":1,\"ModelName\":\"M1\",\"MountAngle\":0}]}");
            // With the device file deleted and the JSON reloaded, the register list starts empty,
            // so the new device becomes number 1.
            File.Delete(cnst.FILE_NAME_CUT_DEVICE);
            CutDeviceJson.RenewJson();
            // The cutting machine's host lists one device.
            var host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            // The form reaches the fake host through the CfxPort setting.
            Properties.Settings.Default["CfxPort"] = ((IPEndPoint)host.LocalEndpoint).Port;
            Task.Run(() =>
            {
                // Every connection gets the same one-device list; the loop ends when Stop makes
                // the pending accept throw.
                while (true)
                {
                    using var client = host.AcceptTcpClient();
                    StreamUtility.Write(client.GetStream(), new List<ConnectCutDevice> { new ConnectCutDevice { ModelName = "M1", DeviceName = "CFX-01", OutputPort = "5000", IPAddress = "127.0.0.1" } });
                }
            });
            var form = CuttingDeviceForm.GetCutDeviceFormInstance;
            form.Show();
            Find<Button>(form, "btnRegist").PerformClick();
            // The asserts read the file only after the click has returned and the host has been
            // stopped.
            host.Stop();
            var device = Json.Utility.ReadJson<CutDeviceRoot>(cnst.FILE_NAME_CUT_DEVICE).CutDevice[0];
            Assert.Equal(("1", "M1", "CFX-01", "5000", "127.0.0.1"), (device.No, device.Model, device.DeviceName, device.Port, device.IPAddress));
            Assert.Equal(1, Find<DataGridView>(form, "dgvCutDevice").Rows.Count);
            form.Close();
        }

        [Fact]
        public void DisplayImageShowsCalibrationResultOfOpenedImage()
        {
            // At 40 µm per pixel, the target's 25 px offset becomes the 1000 µm shown in the
            // label.
            Calibration.PixelData.GetInstance().OnePixelSize_um = 40;
            string file = Path.Combine(Path.GetTempPath(), "display-image-" + Guid.NewGuid().ToString("N") + ".bmp");
            using (var img = new OpenCvSharp.Mat(600, 800, OpenCvSharp.MatType.CV_8UC3, OpenCvSharp.Scalar.White))
            {
                // The calibration target, 25 px right of and 25 px above the centre.
                OpenCvSharp.Cv2.Circle(img, new OpenCvSharp.Point(425, 275), 114, OpenCvSharp.Scalar.Black, 12);
                OpenCvSharp.Cv2.Line(img, new OpenCvSharp.Point(311, 275), new OpenCvSharp.Point(539, 275), OpenCvSharp.Scalar.Black, 12);
                OpenCvSharp.Cv2.Line(img, new OpenCvSharp.Point(425, 161), new OpenCvSharp.Point(425, 389), OpenCvSharp.Scalar.Black, 12);
                img.SaveImage(file);
            }
            var form = DisplayImageForm.GetSDisplayImageFormInstance;
            form.Show();
            // ShowImage is private, so it is invoked through reflection with the saved file's
            // path.
            typeof(DisplayImageForm).GetMethod("ShowImage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { file });
            Assert.EndsWith("OutOfPosition (1000, 1000)", Find<Label>(form, "lblCalibrationSize").Text);
            Assert.NotNull(Find<PictureBox>(form, "picImage").Image);
            form.Close();
            File.Delete(file);
        }

        [Fact]
        public void CameraDeviceSavesEnteredValues()
        {
            var form = CameraDeviceForm.GetCameraDeviceFormInstance;
            form.Show();
            Find<TextBox>(form, "txtInputName").Text = "CAM";
            Find<TextBox>(form, "txtDeviceID").Text = "00:11:22:33:44:55";
            Find<TextBox>(form, "txtIPAddress").Text = "127.0.0.1";
            Find<Button>(form, "btnSave").PerformClick();
            var device = CameraDeviceJson.GetInstance().CameraDeviceRootItem.CameraDevice;
            Assert.Equal(("CAM", "00:11:22:33:44:55", "127.0.0.1"), (device.InputName, device.DeviceID, device.IPAddress));
            // Saving also disposes the form.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SettingSavesEnteredValues()
        {
            var form = SettingForm.GetSettingFormInstance();
            form.Show();
            Find<TextBox>(form, "txtIpAddress").Text = "127.0.0.1";
            Find<NumericUpDown>(form, "nudMaxSizeRollBackups").Value = 7;
            Find<Button>(form, "btnSave").PerformClick();
            var setting = Json.Utility.ReadJson<ProcSettingJson.ProcSettingRoot>(
                Path.Combine(ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, "ProcSetting.json")).ProcSetting;
            // Both values are read back from ProcSetting.json in the data folder, not from the
            // form.
            Assert.Equal(("127.0.0.1", 7), (setting.IpAddress, setting.MaxSizeRollBackups));
        }

        [Fact]
        public void VersionListsProgramVersion()
        {
            var form = VersionForm.GetVersionFormInstance();
            form.Show();
            var row = Find<DataGridView>(form, "dgvVersion").Rows[0];
            // Cell 1 of the first row holds the program version.
            Assert.Equal(Properties.Settings.Default.AppVersion, row.Cells[1].Value);
            form.Close();
        }

        [Fact]
        public void LogShowsLastLine()
        {
            // A GUID makes the line unique, so a match shows the form read the newest log entry.
            string line = "screen test " + Guid.NewGuid();
            Loggg.Info(line);
            var form = DisplayLogForm.GetDisplayLogFormInstance();
            form.Show();
            // The list box selects its last line, which must be the one just logged.
            Assert.EndsWith(line, (string)Find<ListBox>(form, "lstLog").SelectedItem);
            form.Close();
        }
    }
}
