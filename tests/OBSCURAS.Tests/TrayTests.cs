/*
 * Exercises the tray icon and the screens it opens. AppSetting.json decides which menu items
 * exist, and notices sent to the teaching and edge-result observers must open their forms. Pump
 * runs the message loop so those forms can appear, and it closes any modal box they raise. Tests
 * rewrite the settings and cut device files and reset the cached copies, since both are read once
 * and kept in static state. CloseIcon removes each tray icon, and forms opened by notices are
 * released in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Forms;
using OBSCURAS.Json;
using Res = OBSCURAS.Properties.Resources;
using Xunit;

namespace OBSCURAS.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so these tests never overlap with each
    /// other on the shared static forms and settings.
    /// </summary>
    [Collection("WinForms")]
    public class TrayTests
    {
        /// <summary>
        /// Writes Debug, UseCameraConfig and CameraAdjustmentFunctionMode as JSON; the doubled
        /// braces in the interpolated string are literal braces.
        /// </summary>
        private static void WriteAppSetting(bool debug, bool useCameraConfig, int mode)
        {
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            File.WriteAllText(Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.SETTINGFILE_NAME),
                $"{{\"AppSetting\":{{\"Debug\":{debug.ToString().ToLower()},\"UseCameraConfig\":{useCameraConfig.ToString().ToLower()},\"CameraAdjustmentFunctionMode\":{mode}}}}}");
            // The setting is read once and cached; a new file needs a fresh read.
            typeof(AppSettingJson).GetProperty("_AppSettingRoot", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string[] MenuOf(TaskBar taskBar)
        {
            // The menu lives in a private static field, so it reflects the most recently built
            // TaskBar; Distinct keeps one of each text.
            var menu = (ContextMenuStrip)typeof(TaskBar).GetField("contextMS", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return menu.Items.Cast<ToolStripItem>().Select(i => i.Text).Distinct().ToArray();
        }

        // Pumps the UI thread until done() holds; message boxes raised meanwhile are closed (done() is
        // also asked while one is up).
        private static void Pump(Func<bool> done, int milliseconds)
        {
            // A Forms timer ticks only while messages are pumped, either by the loop below or by a
            // modal box's own loop. Every 200 ms it calls done() first, so state can be captured
            // before the modal forms are closed.
            using (var closer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                closer.Tick += (s, e) => { done(); foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) f.Close(); };
                closer.Start();
                var until = DateTime.Now.AddMilliseconds(milliseconds);
                // Stops on done() or at the deadline without saying which, so callers assert on
                // what done() collected.
                while (!done() && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }

        [Fact]
        public void MenuFollowsAppSetting()
        {
            // Debug true adds the display-image item, UseCameraConfig false leaves out the camera
            // item, and mode 1 adds simple adjustment; the second file flips all three.
            WriteAppSetting(true, false, 1);
            var taskBar = new TaskBar();
            var menu = MenuOf(taskBar);
            // The icon is closed before the asserts, so a failing assert doesn't leave it in the
            // tray.
            TaskBar.CloseIcon();
            Assert.Contains(Res.IconMenuDisplayImage, menu);
            Assert.DoesNotContain(Res.IconMenuCamera, menu);
            Assert.Contains(Res.IconSimpleAdjustment, menu);

            WriteAppSetting(false, true, 2);
            taskBar = new TaskBar();
            menu = MenuOf(taskBar);
            TaskBar.CloseIcon();
            Assert.DoesNotContain(Res.IconMenuDisplayImage, menu);
            Assert.Contains(Res.IconMenuCamera, menu);
            Assert.DoesNotContain(Res.IconSimpleAdjustment, menu);
            // Exit stays the last item.
            Assert.Equal(Res.IconMenuExit, menu.Last());
        }

        [Fact]
        public void TeachingNoticeOpensTeachingMarkForm()
        {
            WriteAppSetting(false, false, 0);
            SetCutDevices();
            var taskBar = new TaskBar();
            try
            {
                // DetectionTotalNum 3 is the value the counter maximum label is expected to show.
                Controllers.OvserverTeachingData.GetOvserverTeachingDataInstance().SendNotice(
                    new PhotographicResult.TeachingData { ShootingID = 7, DetectionNum = 1, DetectionTotalNum = 3, DataNum = 1, TotalNum = 2 });
                // Without a cutting machine the screen reports it and closes itself, so what it shows
                // is read as soon as it is open.
                string counterMax = null;
                System.Drawing.Size nextSize = default;
                Pump(() =>
                {
                    var form = Application.OpenForms.OfType<TeachingMarkForm>().FirstOrDefault();
                    // Reading only once keeps the values from when the form first appeared, before
                    // it closes itself.
                    if (form != null && counterMax == null)
                    {
                        counterMax = form.Controls.Find("lblMarkCounterMax", true).Single().Text;
                        nextSize = form.Controls.Find("btnNext", true).Single().Size;
                    }
                    return counterMax != null;
                }, 10000);

                Assert.Equal("3", counterMax);
                Assert.Equal(new System.Drawing.Size(180, 44), nextSize);
            }
            finally
            {
                // Releasing the instance and then pumping for 500 ms lets the closing messages run
                // before the icon is removed.
                TeachingMarkForm.ReleaseFormInstance();
                Pump(() => false, 500);
                TaskBar.CloseIcon();
            }
        }

        [Fact]
        public void EdgeResultNoticeOpensFormShowingTheShot()
        {
            WriteAppSetting(false, false, 0);
            SetCutDevices();
            var taskBar = new TaskBar();
            try
            {
                Controllers.ObserverDetectEdgeResultData.GetObserverDetectResultInstance().SendNotice(new PhotographicResult.DetectEdgeResultSource
                {
                    patternID = CommonValue.PatternID.EdgeLowLeft,
                    shootingId = 8,
                    source = new OpenCvSharp.Mat(600, 800, OpenCvSharp.MatType.CV_8UC3, OpenCvSharp.Scalar.White),
                    resultDto = new PhotographicResult.DetectResultDto { ResultCode = PhotographicResult.ResultCode.NoProblem },
                });
                System.Drawing.Image shown = null;
                Pump(() =>
                {
                    var form = Application.OpenForms.OfType<DetectEdgeResultForm>().FirstOrDefault();
                    // ??= keeps the first image found, even if the form goes away later.
                    shown ??= ((PictureBox)form?.Controls.Find("pbxCaputure", true).Single())?.Image;
                    return shown != null;
                }, 10000);
                // The picture box holds the shot at its full 800x600 size.
                Assert.Equal(new System.Drawing.Size(800, 600), shown?.Size);
            }
            finally
            {
                DetectEdgeResultForm.ReleaseFormInstance();
                Pump(() => false, 500);
                TaskBar.CloseIcon();
            }
        }

        /// <summary>
        /// On a machine mounted at 180 degrees the view is turned half round, so a manual pick 125 px
        /// right of its centre is sent as 125 px (5000 µm) left in the camera's axes.
        /// </summary>
        [Fact]
        public void ManualPickOnHalfTurnedMountIsSentInCameraAxes()
        {
            WriteAppSetting(false, false, 0);
            // Model CUTTER with MountAngle 180, together with a cut device of that model, is what
            // turns the pick half round.
            File.WriteAllText(new Common.Const().FILE_NAME_MODEL_LIST, "{\"Model\":[{\"ModelID\":1,\"ModelName\":\"CUTTER\",\"MountAngle\":180}]}");
            ModelJson.RenewJson();
            SetCutDevices(new Json.CutDevice { Model = "CUTTER" });
            Calibration.PixelData.GetInstance().OnePixelSize_um = 40;
            // Shot 9 is stored before the form receives result data for it.
            ExternalComm.Data.ShootingDataStocker.AddData(9, new ExternalComm.Data.InternalHoldingData());
            var result = new PhotographicResult.DetectResultDto { ResultCode = PhotographicResult.ResultCode.NoProblem };
            // A form of its own rather than the shared instance, disposed when the test ends.
            using var form = new DetectEdgeResultForm();
            form.ReceiveDetctionData(new PhotographicResult.DetectEdgeResultSource { patternID = CommonValue.PatternID.EdgeLowLeft, shootingId = 9, resultDto = result });
            // The load, mouse-move and commit handlers are private, so they are called through
            // reflection in the order a user would trigger them.
            void Call(string name, params object[] args) => typeof(DetectEdgeResultForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            Call("DetectEdgeResultForm_Load", null, EventArgs.Empty);
            // The 512x410 view shows the image at 1/2.5: (306,205) is 50 px right of its centre.
            Call("pbxCaputure_MouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 306, 205, 0));
            Call("CommitCursolPosition");
            // 50 view px times 2.5 is 125 image px, and times 40 µm that is 5000, negated by the
            // half turn. y = 205 is the view's vertical centre (410 / 2), so Y is 0.
            Assert.Equal((-5000, 0), (result.X, result.Y));
        }

        [Fact]
        public void SurveillanceShowsFirstUnmetCondition()
        {
            // With no cut devices, the first unmet condition is the unset device.
            SetCutDevices();
            var form = SurveillanceForm.GetSurveillanceFormInstance();
            form.Show();
            try
            {
                Assert.Equal(Res.LabelStatusCutDeviceUnSettings, form.Controls.Find("lblCondition", true).Single().Text);

                // With the device set, the next check (the cutting machine, not reachable here) is shown.
                SetCutDevices(new Json.CutDevice { Model = "CUTTER", DeviceName = "CUTTER-1", Port = "5000" });
                // The form rechecks on its own; Pump waits up to 3 s for the label to change.
                Pump(() => form.Controls.Find("lblCondition", true).Single().Text != Res.LabelStatusCutDeviceUnSettings, 3000);
                Assert.Equal(Res.LabelStatusCutDeviceNotFound, form.Controls.Find("lblCondition", true).Single().Text);
                Assert.Equal(Res.LabelStatusAdviceCutDeviceNotFound, form.Controls.Find("lblAdvice", true).Single().Text);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>
        /// Writes the given devices (an empty list when none are given) to the cut device file and
        /// reloads the cached copy so the next read sees them.
        /// </summary>
        private static void SetCutDevices(params Json.CutDevice[] devices)
        {
            var root = new Json.CutDeviceRoot();
            root.CutDevice.AddRange(devices);
            Json.Utility.WriteJson(root, new Common.Const().FILE_NAME_CUT_DEVICE);
            Json.CutDeviceJson.RenewJson();
        }
    }
}
