/*
 * Checks two lookups on the cutter side against loopback listeners: the IST exchange that yields
 * the camera ID, and the choice of a cutting device's address from the host's list. Each listener
 * takes port 0, so the system picks a free port, and a background task plays the other side of the
 * exchange once.
 */
using CfxSimulation.communication.commons;
using OBSCURAS.Common;
using OBSCURAS.Controllers;
using OBSCURAS.ExternalComm;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ExternalComm.Data.Logic;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.Json;
using OBSCURAS.SetteingFactory;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace OBSCURAS.Tests
{
    public class CutterLinkTests
    {
        [Theory]
        [InlineData(8, "22:33:44:55:66:77")]
        [InlineData(6, null)]
        public void IstReplyGivesCameraId(int size, string expected)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            byte[] request = new byte[12];
            // The fake cutter keeps the request it receives and replies with result type 10 and
            // the first size bytes of the data.
            Task device = Task.Run(() =>
            {
                using var socket = listener.AcceptTcpClient();
                socket.GetStream().Read(request, 0, request.Length);
                var reply = new MdlBaseData { DeviceCode = new byte[] { 0xff, 0xff, 0xff }, FunctionCode = "IST" };
                reply.Param.type = 10;
                reply.Param.dataSize = (ushort)size;
                reply.Param.variableData = new byte[] { 0, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 }.Take(size).ToArray();
                byte[] bytes = reply.MakeMdlMessage();
                socket.GetStream().Write(bytes, 0, bytes.Length);
            });
            var client = MdlClient.GetInstance("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // With 8 bytes the last six, 22 to 77, form the ID; with only 6 bytes the ID is null.
            new MdlClientLogic().SendCameraid(client, out string cameraId);
            client.Close();
            listener.Stop();
            Assert.Equal(expected, cameraId);
            // The request is three 0xff, ASCII IST, then 1, 1, 0x40, a zero two-byte size and a
            // byte sum: 765 + 240 + 66 = 1071, and 1071 mod 256 = 0x2f.
            Assert.Equal(new byte[] { 0xff, 0xff, 0xff, 0x49, 0x53, 0x54, 1, 1, 0x40, 0, 0, 0x2f }, request);
        }

        [Theory]
        [InlineData("CUTTER", "CUTTER-1", "5000", "127.0.0.2")]
        [InlineData("OTHER", "CUTTER-1", "5000", null)]
        [InlineData("CUTTER", "OTHER", "5000", null)]
        public void CutDeviceAddressFromHostList(string model, string name, string port, string expected)
        {
            var root = new CutDeviceRoot();
            root.CutDevice.Add(new CutDevice { Model = model, DeviceName = name, Port = port });
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            Utility.WriteJson(root, new Const().FILE_NAME_CUT_DEVICE);
            CutDeviceJson.RenewJson();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // CfxPort sends the host-list query to this listener.
            Properties.Settings.Default["CfxPort"] = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                using var host = listener.AcceptTcpClient();
                StreamUtility.Write(host.GetStream(), new List<ConnectCutDevice>
                {
                    new ConnectCutDevice { ModelName = "CUTTER", DeviceName = "CUTTER-2", IPAddress = "127.0.0.3" },
                    new ConnectCutDevice { ModelName = "CUTTER", DeviceName = "CUTTER-1", IPAddress = "127.0.0.2" },
                });
            });
            CutDevice device = CutDeviceSettingsFactory.GetCutDevice();
            listener.Stop();
            // A mismatch gives either no device or one without an address, and ?. turns both into
            // null.
            Assert.Equal(expected, device?.IPAddress);
        }
    }
}
