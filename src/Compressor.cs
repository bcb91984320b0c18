/*
 * Packs text for storage and unpacks it again. CompressString gzips the UTF-8 bytes, prefixes them
 * with the uncompressed byte count as four bytes in BitConverter order, and base64-encodes the
 * result. DecompressString reverses those steps and uses the prefix to size its output buffer.
 * Both log any exception and return their input unchanged.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

internal static class Compressor
{
    public static string CompressString(string text)
    {
        try {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen is true so that disposing the gzip stream, which flushes its final block,
            // does not close memoryStream before it is read back.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            var gZipBuffer = new byte[compressedData.Length + 4];
            System.Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            // Example: "abc" is 3 UTF-8 bytes, so the first four bytes hold the Int32 value 3 and
            // the gzip data starts at offset 4.
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }
        catch (Exception e) { 
            Debug.LogException(e);
            return text;
        }
    }

    public static string DecompressString(string compressedText)
    {
        try {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    int offset = 0;
                    int read;
                    // Read may return fewer bytes than asked, so the loop keeps reading until the
                    // buffer is full or the stream ends.
                    while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += read;
                }

                return Encoding.UTF8.GetString(buffer);
            }
        } catch (Exception e)
        {
            Debug.LogException(e);
            return compressedText;
        }
    }
}
