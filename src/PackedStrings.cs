/*
 * Loads an embedded resource into a byte array once, in the static constructor, and reads
 * length-prefixed UTF-16 strings from it by byte offset.
 */
using System;
using System.IO;
using System.Reflection;

namespace App.Printing
{
    class PackedStrings
    {
        internal static readonly byte[] PackedData;
        
        static PackedStrings()
        {
            if (PackedData == null)
            {
                // The resource name is stored Base64-encoded and decoded as UTF-8 before lookup.
                string id = "VHVyYm9Db2xsYWdlRm9yV2luZG93c1R1cmJvQ29sbGFnZUZvcldpbmRvd3M=";
                byte[] bytes = Convert.FromBase64String(id);
                id = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(id);
                PackedData = StreamUtil.ReadAllBytes(0, stream);
            }
        }
        
        internal static string ReadPackedString(int offset)
        {
            int num = 0;
            // The top bits of the first byte choose the prefix size: 0 gives a 1-byte length, 10
            // gives 2 bytes with that bit cleared (0x81 0x04 gives 260), 11 gives 4 bytes.
            if ((PackedData[offset] & 128) == 0)
            {
                num = (int)PackedData[offset];
                offset++;
            }
            else if ((PackedData[offset] & 64) == 0)
            {
                num = (((int)PackedData[offset] & -129) << 8 | (int)PackedData[offset + 1]);
                offset += 2;
            }
            else
            {
                num = (((int)PackedData[offset] & -193) << 24 | (int)PackedData[offset + 1] << 16 | (int)PackedData[offset + 2] << 8 | (int)PackedData[offset + 3]);
                offset += 4;
            }
            if (num < 1)
            {
                return string.Empty;
            }
            // The length counts bytes, so 260 bytes decode to 130 characters.
            string text = System.Text.Encoding.Unicode.GetString(PackedData, offset, num);
            return string.Intern(text);
        }
    }
}
