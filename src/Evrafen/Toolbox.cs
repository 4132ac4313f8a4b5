using System;
using System.Buffers.Binary;
using System.Text;

namespace Evrafen
{
    /// <summary>
    /// Byte and text helpers for the records. Every value travels little-endian, the order the
    /// readers' BitConverter calls expect.
    /// </summary>
    public static class Toolbox
    {
        public static void ToBytes(short value, ref byte[] b, int offset)
        {
            BinaryPrimitives.WriteInt16LittleEndian(new Span<byte>(b, offset, 2), value);
        }

        public static void ToBytes(ushort value, ref byte[] b, int offset)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(new Span<byte>(b, offset, 2), value);
        }

        public static void ToBytes(uint value, ref byte[] b, int offset)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(new Span<byte>(b, offset, 4), value);
        }

        /// <summary>
        /// Writes the low count bytes of value; a value too large for count bytes is clipped to the
        /// largest that fits.
        /// </summary>
        public static void ClipUInt64(ulong value, ref byte[] b, int offset, int count)
        {
            ulong largest = count >= 8 ? ulong.MaxValue : (1UL << (8 * count)) - 1;
            value = Math.Min(value, largest);
            for (int i = 0; i < count; i++)
            {
                b[offset + i] = (byte)(value >> (8 * i));
            }
        }

        public static ulong ToUInt64(byte[] data, int offset, int count)
        {
            ulong value = 0;
            for (int i = count - 1; i >= 0; i--)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        /// <summary>
        /// Drops NULs and other control characters and trims the ends.
        /// </summary>
        public static string CleanString(string text)
        {
            StringBuilder clean = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsControl(c))
                {
                    clean.Append(c);
                }
            }
            return clean.ToString().Trim();
        }
    }
}
