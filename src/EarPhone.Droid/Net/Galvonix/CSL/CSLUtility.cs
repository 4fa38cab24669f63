using System;
using System.Linq;

namespace Net.Galvonix.CSL
{
    /// <summary>
    /// Byte helpers for the command protocol: hex dumps and big-endian integer fields.
    /// </summary>
    public class CSLUtility
    {
        /// <summary>
        /// Each byte as two uppercase hex digits, joined by separator, e.g. {0xFF, 0x01} with " "
        /// gives "FF 01".
        /// </summary>
        public static string ToHexString(byte[] data, int offset, int length, string separator)
        {
            return string.Join(separator, data.Skip(offset).Take(length).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Writes the low length bytes of value into data at offset, most significant first; a
        /// negative value keeps its two's complement bytes, e.g. -50 in two bytes is FF CE.
        /// </summary>
        public static void WriteIntBE(int value, byte[] data, int offset, int length)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                data[offset + i] = (byte)value;
                value >>= 8;
            }
        }

        /// <summary>
        /// Reads length bytes at offset as an unsigned big-endian number, e.g. FF CE gives 65486.
        /// </summary>
        public static int ToIntBE(byte[] data, int offset, int length)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
