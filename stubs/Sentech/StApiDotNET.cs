// Stand-in for the Sentech camera SDK (Sentech.StApiDotNET), which cannot be had here: only the
// members the program calls. It finds one camera on this machine. Its ID and IP address come from
// OBSCURAS_CAMERA_ID and OBSCURAS_CAMERA_IP (00:11:22:33:44:55 and 127.0.0.1 when not set); its
// frames are the image files of the folder OBSCURAS_CAMERA_IMAGES names, in name order and over
// again (a grey 640x480 frame when the variable is not set; no frame when the folder holds no
// image); its features live in memory for the life of the process.
using OpenCvSharp;
using Sentech.GenApiDotNET;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Sentech.StApiDotNET
{
    /// <summary>An image grabbed by the camera: BGR, 3 bytes a pixel.</summary>
    public interface IStImage
    {
        uint ImageWidth { get; }
        uint ImageHeight { get; }
        byte[] GetByteArray();
    }

    public interface IStDeviceInfo
    {
        string ID { get; }
        string DisplayName { get; }
        string IPAddress { get; }
    }

    public interface IStPort
    {
        INodeMap GetINodeMap();
    }

    public interface IStFeatureBag
    {
        void StoreNodeMapToBag(INodeMap nodeMap);
    }

    public static class CStApiDotNet
    {
        /// <summary>The cameras found: the one stand-in camera.</summary>
        public static IStDeviceInfo[] GetIStDeviceInfoList()
        {
            return new IStDeviceInfo[]
            {
                new DeviceInfo(
                    Environment.GetEnvironmentVariable("OBSCURAS_CAMERA_ID") ?? "00:11:22:33:44:55",
                    Environment.GetEnvironmentVariable("OBSCURAS_CAMERA_IP") ?? "127.0.0.1")
            };
        }

        public static CStDevice CreateStDevice(IStDeviceInfo deviceInfo) => new CStDevice(deviceInfo);

        public static IStFeatureBag CreateStFeatureBag() => new FeatureBag();

        private class DeviceInfo : IStDeviceInfo
        {
            internal DeviceInfo(string id, string ipAddress) { ID = id; IPAddress = ipAddress; }
            public string ID { get; }
            public string DisplayName => "Stand-in camera (" + ID + ")";
            public string IPAddress { get; }
        }

        private class FeatureBag : IStFeatureBag
        {
            private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

            public void StoreNodeMapToBag(INodeMap nodeMap)
            {
                foreach (var node in ((NodeMap)nodeMap).Nodes.Where(x => x.Value is IValue))
                {
                    _Values[node.Key] = node.Value.ToString();
                }
            }
        }
    }

    /// <summary>An opened camera.</summary>
    public class CStDevice : IDisposable
    {
        private const int FRAME_INTERVAL = 33;
        private readonly IStDeviceInfo _DeviceInfo;
        private int _FrameIndex;
        private bool _Disposed;

        internal CStDevice(IStDeviceInfo deviceInfo) { _DeviceInfo = deviceInfo; }

        public IStDeviceInfo GetIStDeviceInfo() => _DeviceInfo;

        public IStPort GetRemoteIStPort() => StandInCamera.Port;

        /// <summary>Waits for the next frame; throws TimeoutException when none comes in time.</summary>
        public IStImage RetrieveImage(int timeout)
        {
            if (_Disposed)
            {
                throw new ObjectDisposedException(nameof(CStDevice));
            }
            Thread.Sleep(FRAME_INTERVAL);
            string folder = Environment.GetEnvironmentVariable("OBSCURAS_CAMERA_IMAGES");
            if (string.IsNullOrEmpty(folder))
            {
                return new StImage(640, 480, Enumerable.Repeat((byte)128, 640 * 480 * 3).ToArray());
            }
            string[] files = Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(IsImageFile).OrderBy(x => x, StringComparer.Ordinal).ToArray()
                : new string[0];
            if (files.Length > 0)
            {
                using (Mat mat = Cv2.ImRead(files[_FrameIndex++ % files.Length], ImreadModes.Color))
                {
                    if (!mat.Empty())
                    {
                        var bytes = new byte[mat.Rows * mat.Cols * 3];
                        Marshal.Copy(mat.Data, bytes, 0, bytes.Length);
                        return new StImage(mat.Cols, mat.Rows, bytes);
                    }
                }
            }
            Thread.Sleep(Math.Max(0, timeout - FRAME_INTERVAL));
            throw new TimeoutException("No frame from the camera.");
        }

        public void Dispose() => _Disposed = true;

        private static bool IsImageFile(string path)
        {
            return new[] { ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff" }.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        private class StImage : IStImage
        {
            private readonly byte[] _Bytes;
            internal StImage(int width, int height, byte[] bytes) { ImageWidth = (uint)width; ImageHeight = (uint)height; _Bytes = bytes; }
            public uint ImageWidth { get; }
            public uint ImageHeight { get; }
            public byte[] GetByteArray() => _Bytes;
        }
    }

    /// <summary>
    /// The camera's features. UserSetSave stores the value features in the selected user set
    /// (not in Default, which holds the values the camera starts with); UserSetLoad puts them back.
    /// </summary>
    internal static class StandInCamera
    {
        private static readonly NodeMap _NodeMap = new NodeMap();
        private static readonly Dictionary<string, Dictionary<string, string>> _UserSets = new Dictionary<string, Dictionary<string, string>>();

        internal static IStPort Port { get; } = new RemotePort();

        static StandInCamera()
        {
            var nodes = _NodeMap.Nodes;
            nodes["UserSetSelector"] = new EnumNode("Default", "Default", "UserSet1");
            nodes["UserSetDefault"] = new EnumNode("Default", "Default", "UserSet1");
            nodes["PixelFormat"] = new EnumNode("BGR8", "Mono8", "BayerRG8", "RGB8", "BGR8");
            nodes["ExposureMode"] = new EnumNode("Timed", "Off", "Timed");
            nodes["ExposureAuto"] = new EnumNode("Off", "Off", "Once", "Continuous");
            nodes["ExposureTime"] = new FloatNode(10000);
            nodes["ExposureAutoLimitMin"] = new FloatNode(100);
            nodes["ExposureAutoLimitMax"] = new FloatNode(100000);
            nodes["AutoLuminanceTarget"] = new IntegerNode(128);
            nodes["GainAuto"] = new EnumNode("Off", "Off", "Once", "Continuous");
            nodes["GainSelector"] = new EnumNode("AnalogAll", "AnalogAll", "DigitalAll");
            nodes["Gain"] = new FloatNode(0);
            nodes["GainAutoLimitMin"] = new FloatNode(0);
            nodes["GainAutoLimitMax"] = new FloatNode(24);
            nodes["BalanceWhiteAuto"] = new EnumNode("Off", "Off", "Once", "Continuous");
            // The program reads the ratios at entries 0, 3 and 4.
            nodes["BalanceRatioSelector"] = new EnumNode("Red", "Red", "Entry1", "Entry2", "Green", "Blue");
            nodes["BalanceRatio"] = new FloatNode(1);
            nodes["UserSetSave"] = new CommandNode(Save);
            nodes["UserSetLoad"] = new CommandNode(Load);
            _UserSets["Default"] = Values();
            _UserSets["UserSet1"] = Values();
        }

        private static string Selected => _NodeMap.GetNode<IEnum>("UserSetSelector").StringValue;

        private static Dictionary<string, string> Values()
        {
            return _NodeMap.Nodes.Where(x => x.Value is IValue && !x.Key.StartsWith("UserSet"))
                .ToDictionary(x => x.Key, x => x.Value.ToString());
        }

        private static void Save()
        {
            if (Selected != "Default")
            {
                _UserSets[Selected] = Values();
            }
        }

        private static void Load()
        {
            foreach (var value in _UserSets[Selected])
            {
                ((IValue)_NodeMap.Nodes[value.Key]).FromString(value.Value);
            }
        }

        private class RemotePort : IStPort
        {
            public INodeMap GetINodeMap() => _NodeMap;
        }
    }
}
