using System;
using System.IO;
using System.IO.Compression;

namespace TypeLib
{
    /// <summary>
    /// Reading a downloaded stream into memory and unpacking the update service's pack (GZip).
    /// </summary>
    public static class MyCompress
    {
        /// <summary>
        /// Reads the stream to its end; len is the expected size (the buffer starts with it).
        /// </summary>
        public static void ReadAllBytesFromStream(Stream stream, int len, out byte[] buffer)
        {
            using (var ms = new MemoryStream(Math.Max(len, 0)))
            {
                stream.CopyTo(ms);
                buffer = ms.ToArray();
            }
        }

        /// <summary>
        /// Unpacks GZip data; len is the expected unpacked size. False when the data is no GZip.
        /// </summary>
        public static bool ZipDeCompress(byte[] source, int len, out byte[] result)
        {
            try
            {
                using (var gz = new GZipStream(new MemoryStream(source), CompressionMode.Decompress))
                using (var ms = new MemoryStream(Math.Max(len, 0)))
                {
                    gz.CopyTo(ms);
                    result = ms.ToArray();
                    return true;
                }
            }
            catch (Exception e)
            {
                new Dbg(len).SendLogExept(e);
                result = null;
                return false;
            }
        }
    }
}
