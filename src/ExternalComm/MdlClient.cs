/*
 * Connects to the cutting machine over TCP and performs one exchange per Write. The request frame
 * is sent, then the reply is read in two steps: first its fixed header, then the length that
 * header declares. The reply is parsed into a received-frame object.
 */
using OBSCURAS.ExternalComm.Data.Request;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace OBSCURAS.ExternalComm
{
    /// <summary>
    /// カット機へのMDL送信クライアント
    /// </summary>
    public class MdlClient
    {
        private const int MESSAGE_HEADER_LENGTH = 11;

        /// <summary>
        /// Used as ReceiveTimeout, so a read that gets no data for 3 seconds throws.
        /// </summary>
        private const int TIMEOUT_MILLISECONDS = 3000;

        private readonly TcpClient _TcpClient;

        private MdlClient(TcpClient tcpClient)
        {
            _TcpClient = tcpClient;
        }

        /// <summary>
        /// カット機に接続する
        /// </summary>
        public static MdlClient GetInstance(string ip, int port)
        {
            // Connects in the constructor, so an unreachable machine throws here.
            TcpClient tcpClient = new TcpClient(ip, port);
            tcpClient.ReceiveTimeout = TIMEOUT_MILLISECONDS;
            return new MdlClient(tcpClient);
        }

        /// <summary>
        /// 1フレーム送信し、応答フレームを解析して返す
        /// </summary>
        public MdlRequestBase Write(MdlBaseData request)
        {
            NetworkStream stream = _TcpClient.GetStream();
            byte[] message = request.MakeMdlMessage();
            stream.Write(message, 0, message.Length);

            // The reply is the header, the data size it names, then the checksum byte.
            byte[] header = ReadBytes(stream, MESSAGE_HEADER_LENGTH);
            // Example: size bytes 06 00 mean 6 data bytes plus the checksum, so 7 more bytes are
            // read, giving an 18-byte frame.
            byte[] rest = ReadBytes(stream, BitConverter.ToUInt16(header, 9) + 1);
            return new MdlRequestBase(header.Concat(rest).ToArray());
        }

        /// <summary>
        /// 切断する
        /// </summary>
        public void Close()
        {
            _TcpClient.Close();
        }

        private static byte[] ReadBytes(NetworkStream stream, int count)
        {
            byte[] bytes = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                // Read can return fewer bytes than asked, so the loop continues until count is
                // filled; a return of 0 means the peer closed.
                int read = stream.Read(bytes, offset, count - offset);
                if (read == 0)
                {
                    throw new IOException("The connection was closed before the reply was complete.");
                }
                offset += read;
            }
            return bytes;
        }
    }
}
