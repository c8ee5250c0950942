// Stand-in for the cutting machine and its host (the program calls the host CFX), which are
// devices: the host's device list and the machine's answer to the camera ID query (IST), and
// one MDL command sent to OBSCURAS's server (SendCommand).
//   mono CutterStandIn.exe serve --devices devices.json [--host-port 50100] [--device-port 5000]
//        [--camera-id 00:11:22:33:44:55]
//   mono CutterStandIn.exe send <host> <port> <function code> <process> <position> [data hex]
using System;
using System.Collections.Generic;
using System.Threading;

namespace CutterStandIn
{
    internal static class Program
    {
        private const string USAGE = "usage: CutterStandIn serve --devices FILE [--host-port 50100] [--device-port 5000] [--camera-id 00:11:22:33:44:55]\n       CutterStandIn send <host> <port> <function code> <process> <position> [data hex]";

        private static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            switch (args.Length > 0 ? args[0] : null)
            {
                case "serve":
                    if (!options.ContainsKey("--devices"))
                    {
                        break;
                    }
                    new DeviceListHost(options["--devices"], int.Parse(Option(options, "--host-port", "50100"))).Start();
                    new CameraIdResponder(int.Parse(Option(options, "--device-port", "5000")), Option(options, "--camera-id", "00:11:22:33:44:55")).Start();
                    Thread.Sleep(Timeout.Infinite);
                    return 0;
                case "send":
                    return SendCommand.Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(args, 1)));
            }
            Console.Error.WriteLine(USAGE);
            return 2;
        }

        private static string Option(Dictionary<string, string> options, string name, string defaultValue)
        {
            return options.TryGetValue(name, out string value) ? value : defaultValue;
        }
    }
}
