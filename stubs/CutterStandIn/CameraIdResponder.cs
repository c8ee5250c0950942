// Stand-in for the cutting machine's device port: answers the camera ID query (IST) with the
// camera ID it was given, in MDL frames (checksum: the sum of all bytes before it, modulo 256).
using OBSCURAS.ExternalComm.Data.Request;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CutterStandIn
{
    internal class CameraIdResponder
    {
        private const int MESSAGE_HEADER_LENGTH = 11;
        private readonly TcpListener _Listener;
        private readonly byte[] _CameraId;

        public CameraIdResponder(int port, string cameraId)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _CameraId = cameraId.Split(':').Select(s => Convert.ToByte(s, 16)).ToArray();
        }

        public void Start()
        {
            _Listener.Start();
            Console.WriteLine("device: answering IST on {0}", _Listener.LocalEndpoint);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client = _Listener.AcceptTcpClient();
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] frame;
                    while ((frame = ReadFrame(stream)) != null)
                    {
                        byte[] reply = MakeReply(frame).MakeMdlMessage();
                        stream.Write(reply, 0, reply.Length);
                        Console.WriteLine("device: {0} -> {1}", BitConverter.ToString(frame), BitConverter.ToString(reply));
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("device: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The reply echoes the request's header; its type is the result code: 10 with 2 zero bytes and
        /// the camera ID, 20 on a bad checksum, 31 for any function but IST.
        /// </summary>
        private MdlBaseData MakeReply(byte[] frame)
        {
            MdlRequestBase request = new MdlRequestBase(frame);
            MdlBaseData reply = new MdlBaseData { DeviceCode = request.DeviceCode, FunctionCode = request.FunctionCode };
            reply.Param.position = request.Param.position;
            reply.Param.process = request.Param.process;
            if (request.CheckSum != MdlBaseData.CalcChekSum(frame.Take(frame.Length - 1).ToArray()))
            {
                reply.Param.type = 20;
            }
            else if (request.FunctionCode != "IST")
            {
                reply.Param.type = 31;
            }
            else
            {
                reply.Param.type = 10;
                reply.Param.variableData = new byte[2].Concat(_CameraId).ToArray();
                reply.Param.dataSize = (ushort)reply.Param.variableData.Length;
            }
            return reply;
        }

        /// <summary>
        /// One frame: the header, the data size it names, then the checksum; null once the peer closes.
        /// </summary>
        private static byte[] ReadFrame(Stream stream)
        {
            byte[] header = ReadBytes(stream, MESSAGE_HEADER_LENGTH);
            if (header == null)
            {
                return null;
            }
            byte[] rest = ReadBytes(stream, BitConverter.ToUInt16(header, 9) + 1);
            return rest == null ? null : header.Concat(rest).ToArray();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(bytes, offset, count - offset);
                if (read == 0)
                {
                    return null;
                }
                offset += read;
            }
            return bytes;
        }
    }
}
