// Stand-in for the cutting machine's host (CFX): on each connection to the host port it writes the
// connected devices, read from the given JSON file, framed by StreamUtility (a length, then JSON),
// as Controllers.CutDeviceController.GetDeviceList reads them.
using CfxSimulation.communication.commons;
using OBSCURAS.Controllers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace CutterStandIn
{
    internal class DeviceListHost
    {
        private readonly string _DevicesFile;
        private readonly TcpListener _Listener;

        public DeviceListHost(string devicesFile, int port)
        {
            _DevicesFile = devicesFile;
            _Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            _Listener.Start();
            Console.WriteLine("host: serving {0} on {1}", _DevicesFile, _Listener.LocalEndpoint);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                using (TcpClient client = _Listener.AcceptTcpClient())
                {
                    try
                    {
                        // The file is read on each connection, so editing it changes the next answer.
                        var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip };
                        var devices = JsonSerializer.Deserialize<List<ConnectCutDevice>>(File.ReadAllText(_DevicesFile), options);
                        StreamUtility.Write(client.GetStream(), devices);
                        Console.WriteLine("host: sent {0} device(s)", devices.Count);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("host: " + ex.Message);
                    }
                }
            }
        }
    }
}
