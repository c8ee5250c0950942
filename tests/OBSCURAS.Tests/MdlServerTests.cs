/*
 * Runs the MDL command protocol end to end over loopback TCP. Each test builds a request frame,
 * hands the accepted server socket to MdlCommandSwitcher.Call, and decodes the reply's header and
 * payload. Shot requests (F26) analyse the image that SimulationImage wrote, so a test sets up the
 * image, sends the shot, then polls I26 until the result code moves on. The stores behind these
 * calls are static and outlast each test: ShootingDataStocker, the teaching observer and the
 * firmware version fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBSCURAS.Calibration;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm;
using OBSCURAS.ExternalComm.Data;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.Json;
using OBSCURAS.Properties;
using OpenCvSharp;
using PhotographicResult;
using Xunit;

namespace OBSCURAS.Tests
{
    public class MdlServerTests
    {
        /// <summary>
        /// Lays out a request in this order: device byte, two 0xff bytes, the three-letter
        /// function, type, position, process, a 2-byte size in BitConverter order, the data, then a
        /// checksum over every byte before it. This gives an 11-byte header with process at index
        /// 8. A size of -1 takes the data length; any other value is written as given, so a frame
        /// can declare more data than it carries.
        /// </summary>
        private static byte[] Frame(string func, byte process, byte[] data, byte type = 1, byte position = 1, int size = -1, byte device = 0xff)
        {
            var f = new List<byte> { device, 0xff, 0xff };
            f.AddRange(Encoding.ASCII.GetBytes(func));
            f.AddRange(new byte[] { type, position, process });
            f.AddRange(BitConverter.GetBytes((ushort)(size < 0 ? data.Length : size)));
            f.AddRange(data);
            f.Add(MdlBaseData.CalcChekSum(f.ToArray()));
            return f.ToArray();
        }

        /// <summary>
        /// Returns what a single Read delivers, at most 512 bytes; each reply in these tests is
        /// taken from that one read.
        /// </summary>
        private static byte[] ReadReply(NetworkStream stream)
        {
            var buf = new byte[512];
            int n = stream.Read(buf, 0, buf.Length);
            return buf.Take(n).ToArray();
        }

        /// <summary>One frame on a loopback connection, handled by MdlCommandSwitcher.Call; returns what has arrived settleMilliseconds after it.</summary>
        private static byte[] Send(byte[] frame, int settleMilliseconds = 0)
        {
            // Port 0 lets the OS pick a free port, so tests don't compete for a fixed one.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using var server = listener.AcceptTcpClient();
                // The frame is written before Call runs on this same thread, so Call finds the
                // request already waiting on its stream.
                client.GetStream().Write(frame, 0, frame.Length);
                MdlCommandSwitcher.Call(server, server.GetStream());
                // A reply written after Call returns is collected only if it arrives within this
                // pause.
                Thread.Sleep(settleMilliseconds);
                return ReadReply(client.GetStream());
            }
            finally
            {
                // Client and server are disposed by their using declarations when the try block
                // ends; only the listener needs an explicit stop.
                listener.Stop();
            }
        }

        /// <summary>
        /// Encodes fields as the frames expect: a long becomes a 4-byte int, and a string is
        /// NUL-padded to 8 ASCII bytes (a longer one keeps its full length). Anything else becomes
        /// a 2-byte ushort. Negative values must be passed as long, since Convert.ToUInt16 throws
        /// on them; -10L gives four bytes, while 101 gives two.
        /// </summary>
        private static byte[] Data(params object[] values) =>
            values.SelectMany(v => v is long l ? BitConverter.GetBytes((int)l) : v is string s ? Encoding.ASCII.GetBytes(s.PadRight(8, '\0')) : BitConverter.GetBytes(Convert.ToUInt16(v))).ToArray();

        /// <summary>
        /// Reads the 2-byte length at offset 9 and returns that many bytes after the 11-byte
        /// header, which leaves out the trailing checksum.
        /// </summary>
        private static byte[] Payload(byte[] reply) => reply.Skip(11).Take(BitConverter.ToUInt16(reply, 9)).ToArray();

        /// <summary>
        /// The I26 data is the shot id, an 8-byte firmware string and an empty 8-byte string, 18
        /// bytes in all.
        /// </summary>
        private static byte[] I26(ushort id, byte process = 1, string fw = "") => Send(Frame("I26", process, Data(id, fw, "")));

        /// <summary>Polls I26 until the result is no longer BeingCalculated; returns its payload.</summary>
        private static byte[] PollResult(ushort id, byte process)
        {
            byte[] payload = null;
            // At most 100 rounds 100 ms apart, about 10 s; if the code is still 1 after that, the
            // last payload is returned anyway.
            for (int i = 0; i < 100; i++)
            {
                payload = Payload(I26(id, process));
                // The result code sits at payload offset 2, right after the 2-byte id.
                if (BitConverter.ToUInt16(payload, 2) != 1) break;
                Thread.Sleep(100);
            }
            return payload;
        }

        private static void SimulationImage(Action<Mat> draw)
        {
            // Each call gets a new folder holding one shot.bmp, so images from earlier calls are
            // not in the folder the analyzer reads.
            string dir = Path.Combine(Path.GetTempPath(), "mdl-sim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using var img = new Mat(600, 800, MatType.CV_8UC3, Scalar.White);
            // draw may replace the Mat, as the barcode test does with Create; the Mat is saved as
            // it stands after draw.
            draw(img);
            img.SaveImage(Path.Combine(dir, "shot.bmp"));
            Settings.Default["SimulationImageDir"] = dir;
            // 40 µm per pixel turns the tests' pixel offsets into the expected µm values, e.g. 25
            // px into 1000.
            PixelData.GetInstance().OnePixelSize_um = 40;
            // A new condition root drops any settings left by earlier tests before CalibrationSize
            // is set.
            ApiConditionJson._ApiConditionRoot = new ApiConditionJson.ApiConditionRoot();
            ApiConditionJson._ApiConditionRoot.ApiCondition.CalibrationSize = 40;
        }

        [Fact]
        public void SquareMarkShot_ThenI26GivesPosition()
        {
            // The square's centre (500, 250) is 100 px right of and 50 px above the image centre
            // (400, 300). At 40 µm per pixel, with Y up, that gives 4000 and 2000 µm.
            SimulationImage(img => Cv2.Rectangle(img, new Rect(400, 150, 200, 200), Scalar.Black, -1));
            byte[] reply = Send(Frame("F26", 1, Data(0, 13, 101)));
            // Code 10 at reply index 6 is the normal answer; the F26 payload holds only the wait
            // time.
            Assert.Equal(10, reply[6]);
            Assert.Equal(Data(Settings.Default.DetectWatiTimeForMarkAngle), Payload(reply));

            byte[] result = PollResult(101, 1);
            // Only the first 18 bytes are compared: id, code 0, pattern 13 and the next 2-byte
            // field, then X and Y as 4-byte values and a 2-byte zero.
            Assert.Equal(Data(101, 0, 13, 12, 4000L, 2000L, 0), result.Take(18).ToArray());

            // A pattern with no detector (the calibration pattern, which resets the stored angle) is answered too.
            Send(Frame("F26", 1, Data(0, 100, 111)));
            Assert.Equal(Data(111, 0, 100, 8, 0L, 0L), PollResult(111, 1));
        }

        [Fact]
        public void CalibrationShot_GivesWaitTimeThenCalibrationResult()
        {
            // The calibration target (ring and cross), 25 px right of and 25 px above the centre.
            SimulationImage(img =>
            {
                Cv2.Circle(img, new Point(425, 275), 114, Scalar.Black, 12);
                Cv2.Line(img, new Point(311, 275), new Point(539, 275), Scalar.Black, 12);
                Cv2.Line(img, new Point(425, 161), new Point(425, 389), Scalar.Black, 12);
            });
            byte[] reply = Send(Frame("F26", 2, Data(0, 100, 102)));
            Assert.Equal(Data(Settings.Default.DetectWaitTimeForCaribration), Payload(reply));

            byte[] result = PollResult(102, 2);
            // A ring centre 25 px right of and 25 px above the image centre gives 1000 µm on each
            // axis. This offset is reported as OutOfPosition, not NoProblem.
            Assert.Equal(Data(102, (int)ResultCode.OutOfPosition, 100, 8, 1000L, 1000L), result);
        }

        [Fact]
        public void TwoBarcodeShots_ThenI26GivesID()
        {
            // The analyzer reads IsSaved from the data folder's AppSetting.json.
            Directory.CreateDirectory(ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER);
            File.WriteAllText(Path.Combine(ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, ExternalComm.Commons.CommonValue.SETTINGFILE_NAME), "{\"AppSetting\":{\"IsSaved\":false}}");
            // ID lines every 57.5 px from the start line, as the analyzer reads them; both shots see the same frame.
            int[] bits = { 0, 1, 3, 4 };
            SimulationImage(img =>
            {
                img.Create(3200, 640, MatType.CV_8UC3);
                img.SetTo(Scalar.White);
                foreach (int n in bits)
                {
                    // The int cast truncates toward zero, so n = 1, 3 and 4 give rows 1515, 1400
                    // and 1342. Each line is 16 px tall and spans the full 640 px width.
                    img[new Rect(0, 1572 + (int)(-57.5 * n), 640, 16)].SetTo(Scalar.Black);
                }
            });
            // The first of the two shots is answered with an empty payload.
            Assert.Empty(Payload(Send(Frame("F26", 5, Data(0, 103, 1, 2, 0L, -10L, 0)))));
            // The expected payload has code 1 at offset 2, and PollResult only returns such a
            // payload after all 100 rounds, so this poll takes about 10 s.
            byte[] during = PollResult(103, 5);
            Send(Frame("F26", 5, Data(0, 103, 2, 2, 0L, -12L, 0)));
            byte[] result = PollResult(103, 5);

            Assert.Equal(Data(103, 1, 30, 8, (long)AnalysisStatus.During, 0L), during);
            // Bits 0, 1, 3 and 4 make the ID 1 + 2 + 8 + 16 = 27.
            Assert.Equal(Data(103, 0, 30, 8, (long)AnalysisStatus.Success, (long)bits.Sum(n => 1 << n)), result);
        }

        /// <summary>
        /// Keeps the last teaching notice and records an OnError call as a stop; SleepMilliseconds
        /// blocks the notifier inside OnNext.
        /// </summary>
        private class TeachingObserver : IObserver<TeachingData>
        {
            public TeachingData Data;
            public bool Stopped;
            public int SleepMilliseconds;
            public void OnNext(TeachingData value) { Data = value; Thread.Sleep(SleepMilliseconds); }
            public void OnError(Exception error) { Stopped = true; }
            public void OnCompleted() { }
        }

        [Fact]
        public void TeachingStart_ReachesSubscriber_AndStopEndsIt()
        {
            var observer = new TeachingObserver();
            using (OvserverTeachingData.GetOvserverTeachingDataInstance().Subscribe(observer))
            {
                // The asserts right after Send rely on the notice having reached OnNext by the
                // time the reply is read.
                Assert.Equal(10, Send(Frame("F26", 6, Data(104, 2, 1, 3, 7)))[6]);
                Assert.Equal(104, observer.Data.ShootingID);
                Assert.Equal(7, observer.Data.DataNum);

                Assert.Equal(10, Send(Frame("F26", 7, Data(104)))[6]);
                // A stop arrives through OnError, not OnCompleted.
                Assert.True(observer.Stopped);
                Assert.Equal(Data(104, (int)TeachingResultCode.Stop), Payload(I26(104, 7)).Take(4).ToArray());
            }
        }

        [Fact]
        public void O26_CorrectionStored_AndInitializeClearsStores()
        {
            // O26 process 2 stores three correction values under key 5; they are passed as longs
            // so that -30 can be encoded.
            Assert.Equal(10, Send(Frame("O26", 2, Data(5, -30L, 40L, 50L)))[6]);
            CorrectionValue value = ShootingDataStocker.GetCorrectionValue(5);
            Assert.Equal(new[] { -30, 40, 50 }, new[] { value.HorizontalRotation, value.HorizontalPerspective, value.VerticalPerspective });

            ShootingDataStocker.AddData(105, new InternalHoldingData());
            // O26 process 1 with no data clears both the shot store and the corrections.
            Assert.Equal(10, Send(Frame("O26", 1, new byte[0]))[6]);
            Assert.Null(ShootingDataStocker.GetOneShootingData(105));
            Assert.Null(ShootingDataStocker.GetCorrectionValue(5));
        }

        [Theory]
        [InlineData(20, "I26", 1, 1, 1, -1, true)]
        [InlineData(31, "X26", 1, 1, 1, -1, false)]
        [InlineData(32, "I26", 2, 1, 1, -1, false)]
        [InlineData(33, "I26", 1, 0, 1, -1, false)]
        [InlineData(34, "I26", 1, 1, 10, -1, false)]
        [InlineData(35, "I26", 1, 1, 1, 600, false)]
        [InlineData(36, "O26", 1, 1, 2, -1, false)]
        [InlineData(10, "O26", 1, 1, 9, -1, false)]
        [InlineData(30, "I26", 1, 1, 1, -1, false, 0)]
        public void ErrorReplies(byte code, string func, byte type, byte position, byte process, int size, bool badSum, byte device = 0xff)
        {
            // Each case breaks one part of an otherwise valid I26 frame. The breaks are the
            // checksum (20), the function name (31), the type (32), the position (33), the process
            // (34), a declared size of 600 against 18 data bytes (35), and device 0 (30). O26 with
            // process 2 gets 36 for this data, while O26 with process 9 gets the normal code 10.
            byte[] frame = Frame(func, process, Data(106, "", ""), type, position, size, device);
            // The byte increment wraps 255 to 0, so the checksum always ends up different.
            if (badSum) frame[frame.Length - 1]++;
            byte[] reply = Send(frame);
            Assert.Equal(code, reply[6]);
            // Error replies also echo the request's process byte at index 8.
            Assert.Equal(process, reply[8]);
        }

        [Fact]
        public void LogicOverrun_Replies37()
        {
            // Blocking 3.5 s in OnNext holds up the teaching start logic long enough for the
            // server to answer with code 37.
            var observer = new TeachingObserver { SleepMilliseconds = 3500 };
            using (OvserverTeachingData.GetOvserverTeachingDataInstance().Subscribe(observer))
            {
                // Read after the logic has ended: only the code 37 frame (11 + 10 + 1 bytes), not the logic's late reply.
                byte[] reply = Send(Frame("F26", 6, Data(107, 1, 1, 1, 1)), 1000);
                Assert.Equal(37, reply[6]);
                Assert.Equal(22, reply.Length);
            }
        }

        [Fact]
        public void I26WithNewFirmware_SetsFWVersion()
        {
            I26(108, 1, "9.9");
            // The firmware string from I26's data ends up as both the current and the previous
            // version.
            Assert.Equal("9.9", CutDeviceVersionCheck.getFWVersion);
            Assert.Equal("9.9", CutDeviceVersionCheck.preFWVersion);
        }

        [Fact]
        public void Server_AnswersEachRequestOnAConnection()
        {
            // Binding port 0 finds a free port, which is released again so that MdlServer can bind
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.True(MdlServer.Start("127.0.0.1", port));
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                NetworkStream stream = client.GetStream();
                // Two requests on one connection check that the server keeps reading after its
                // first reply.
                for (int i = 0; i < 2; i++)
                {
                    byte[] frame = Frame("I26", 1, Data(109, "", ""));
                    stream.Write(frame, 0, frame.Length);
                    // Only the id and the code that follows it, 4, are compared, and both rounds
                    // must match.
                    Assert.Equal(Data(109, 4), Payload(ReadReply(stream)).Take(4).ToArray());
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                MdlServer.Stop();
            }
        }
    }
}
