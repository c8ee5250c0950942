// Stand-in for the cutting machine's side of the MDL commands (I26 / F26 / O26): sends one frame
// to OBSCURAS's MDL server and prints the reply. Called by the stand-in program as
//   send <host> <port> <function code> <process> <position> [data as hex, e.g. 00000d006500]
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace CutterStandIn
{
    public static class SendCommand
    {
        public static int Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: send <host> <port> <function code> <process> <position> [data hex]");
                return 2;
            }
            byte[] data = ParseHex(args.Length > 5 ? args[5] : "");
            var frame = new List<byte> { 0xff, 0xff, 0xff };
            frame.AddRange(Encoding.ASCII.GetBytes(args[2]));
            frame.Add(1);
            frame.Add(byte.Parse(args[4]));
            frame.Add(byte.Parse(args[3]));
            frame.AddRange(BitConverter.GetBytes((ushort)data.Length));
            frame.AddRange(data);
            byte sum = 0;
            foreach (byte b in frame)
            {
                sum += b;
            }
            frame.Add(sum);

            using (var client = new TcpClient(args[0], int.Parse(args[1])))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 5000;
                stream.Write(frame.ToArray(), 0, frame.Count);
                var reply = new byte[512];
                int n = stream.Read(reply, 0, reply.Length);
                if (n < 12)
                {
                    Console.WriteLine("reply too short: " + BitConverter.ToString(reply, 0, n));
                    return 1;
                }
                int size = BitConverter.ToUInt16(reply, 9);
                Console.WriteLine(string.Format("function={0} result={1} position={2} process={3} size={4} data={5}",
                    Encoding.ASCII.GetString(reply, 3, 3), reply[6], reply[7], reply[8], size,
                    BitConverter.ToString(reply, 11, Math.Min(size, n - 11)).Replace("-", "")));
                return reply[6] == 10 ? 0 : 1;
            }
        }

        private static byte[] ParseHex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
