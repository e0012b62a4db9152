using System;
using System.IO;

namespace App.Printing
{
    internal static class StreamUtil
    {
        private const int DefaultBufferSize = 32768;

        /// <summary>
        /// Reads every byte from the stream's current position to its end, without using Length,
        /// so streams that cannot seek work too. initialLength is the size of the read buffer
        /// (0 or less = a default). The stream is left open.
        /// </summary>
        public static byte[] ReadAllBytes(int initialLength, Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            byte[] buffer = new byte[initialLength > 0 ? initialLength : DefaultBufferSize];
            using (MemoryStream result = new MemoryStream())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, read);
                }
                return result.ToArray();
            }
        }
    }
}
