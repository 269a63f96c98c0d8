using System;
using System.Linq;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// Byte helpers of the device protocol: byte order, padding and device time stamps.
    /// </summary>
    public static class Utilities
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Returns a copy of the bytes in reverse order.</summary>
        public static byte[] ReverseByteOrder(byte[] bytes)
        {
            if (bytes == null)
            {
                return new byte[0];
            }
            byte[] result = (byte[])bytes.Clone();
            Array.Reverse(result);
            return result;
        }

        /// <summary>Swaps the two bytes of a 16-bit value.</summary>
        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)((value & 0xFF) << 8 | (value >> 8) & 0xFF);
        }

        /// <summary>Removes the zero bytes that pad the start of the array (receive buffers are padded with zeros; callers reverse first to clean the end).</summary>
        public static byte[] CleanUpBytesPadding(byte[] bytes)
        {
            if (bytes == null)
            {
                return new byte[0];
            }
            int start = 0;
            while (start < bytes.Length && bytes[start] == 0)
            {
                start++;
            }
            byte[] result = new byte[bytes.Length - start];
            Array.Copy(bytes, start, result, 0, result.Length);
            return result;
        }

        /// <summary>True when the array is null, empty or holds only zero bytes.</summary>
        public static bool IsEmptyArrayBytes(byte[] bytes)
        {
            return bytes == null || bytes.All(b => b == 0);
        }

        /// <summary>A device time stamp (seconds since 1970-01-01 UTC) as a UTC DateTime.</summary>
        public static DateTime GetActualTimeStampUTC(UInt32 secondsSince1970)
        {
            return UnixEpoch.AddSeconds(secondsSince1970);
        }
    }
}
