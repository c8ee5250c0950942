/*
 * Frames objects on a stream as a 4-byte length followed by that many bytes of UTF-8 JSON, so
 * Write and Read must be paired on the same stream. The readers and writers are created with
 * leaveOpen set to true, so the stream stays open and the caller keeps ownership of it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace CfxSimulation.communication.commons
{
    static class StreamUtility
    {
        public static TObject Read<TObject>(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // The prefix is a little-endian Int32 as BinaryWriter writes it; a negative value
                // is rejected before any payload is read.
                var dataLength = reader.ReadInt32();
                if (dataLength < 0)
                {
                    throw new InvalidDataException($"Invalid data length: {dataLength}");
                }
                return ConvertFromByteArray<TObject>(ReadPayload(reader, dataLength));
            }
        }
        private static byte[] ReadPayload(BinaryReader reader, int count)
        {
            using (var buffer = new MemoryStream())
            {
                // Reads in chunks of at most 81920 bytes; for count 200000 that is 81920, 81920
                // and 36160. If the stream ends early the loop stops and fewer than count bytes
                // come back; count 0 yields an empty array.
                var chunk = new byte[Math.Min(count, 81920)];
                var remaining = count;
                while (remaining > 0)
                {
                    var read = reader.Read(chunk, 0, Math.Min(remaining, chunk.Length));
                    if (read == 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }
        public static void Write<TObject>(Stream stream, TObject obj)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                var bytes = ConvertToByteArray(obj);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }
        private static byte[] ConvertToByteArray<TObject>(TObject obj)
        {
            return JsonSerializer.SerializeToUtf8Bytes(obj);
        }
        private static TObject ConvertFromByteArray<TObject>(byte[] bytes)
        {
            return JsonSerializer.Deserialize<TObject>(bytes);
        }
    }
}
