/*
 * Builds byte-exact device packets for the tests. Framed writes the shared 20-byte header, and
 * Text, M2MReport1001 and M2MCommandAck wrap their payloads with it. M2Mv2 builds its own header
 * with a trailing CRC. Crc computes checksums independently of the server, so tests can both build
 * packets and verify the server's replies.
 */
using System;
using System.IO;
using System.Text;

namespace Pelvotra.M1.Tests.GprsServer
{
    /// <summary>
    /// Device packets as a device sends them: framed packets (20-byte header, payload), M2M report
    /// payloads in the layout of M2MFormats.txt, M2M v2 packets. Numbers little endian.
    /// </summary>
    public static class Packets
    {
        /// <summary>CRC-16-CCITT, polynomial 0x1021, start 0xFFFF (written here bit by bit, apart from the server's table).</summary>
        public static ushort Crc(byte[] data, int length = -1)
        {
            // Worked check: for ASCII "123456789", this start value gives 0x29B1, the same value
            // GprsServerTests expects from the server's Crc16Ccitt.
            ushort crc = 0xFFFF;
            // A non-negative length limits the CRC to a prefix. For example, Crc(ack, 6) covers
            // only the first six bytes of an M2Mv2 acknowledgement.
            for (int i = 0; i < (length < 0 ? data.Length : length); i++)
            {
                // Each byte is processed most significant bit first: it is XORed into the high
                // byte, then shifted eight times, XORing the polynomial whenever the top bit is
                // set before a shift.
                crc ^= (ushort)(data[i] << 8);
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        public static byte[] Framed(byte[] payload, ushort sequence, ushort payloadProtocol = 0, uint sender = GprsRun.SenderId, bool confirm = true, byte logType = 0, bool badCrc = false)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Header layout, little endian: ushort 1 at offset 0, sequence at 2, payload protocol
            // at 4, total length at 6, confirm byte at 8, log type at 9, payload CRC at 10, sender
            // at 12, and send time at 16.
            w.Write((ushort)1);
            w.Write(sequence);
            w.Write(payloadProtocol);
            // The length includes the header, so a 10-byte payload is written as 30.
            w.Write((ushort)(20 + payload.Length));
            w.Write((byte)(confirm ? 1 : 0));
            w.Write(logType);
            // badCrc flips the lowest bit of the checksum. The header and length stay valid and
            // only the CRC check fails.
            w.Write((ushort)(Crc(payload) ^ (badCrc ? 1 : 0)));
            w.Write(sender);
            // Whole seconds since the Unix epoch, truncated to uint.
            w.Write((uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
            w.Write(payload);
            return ms.ToArray();
        }

        /// <summary>A text report closed by the " EOF" terminator.</summary>
        public static byte[] Text(string report, ushort sequence, uint sender = GprsRun.SenderId)
        {
            // " EOF" is appended before framing, so the length and CRC cover it. The packet is
            // sent with payload protocol 0.
            return Framed(Encoding.ASCII.GetBytes(report + " EOF"), sequence, 0, sender);
        }

        /// <summary>An M2M compact report with analog input and odometer (message 1001).</summary>
        public static byte[] M2MReport1001(ushort sequence, DateTime fixUtc, string driver, string sensorHex, short sensorValue, uint odometerMetres, ushort trigger = 1)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(trigger); w.Write((ushort)0);
            // Coordinates are degrees times 1e7 as int. For example, 14.554729 becomes 145547290,
            // which the parser test expects for latitude.
            w.Write((int)(14.554729 * 1e7)); w.Write((int)(121.024445 * 1e7));
            w.Write((ushort)15); w.Write((ushort)1); w.Write((ushort)8); w.Write((ushort)1);
            w.Write((ushort)40); w.Write((ushort)90); w.Write((uint)500);
            w.Write((ushort)12400); w.Write((ushort)1);
            w.Write((uint)(fixUtc - new DateTime(1970, 1, 1)).TotalSeconds);
            w.Write((ushort)0); w.Write((ushort)515); w.Write((ushort)3); w.Write((ushort)100); w.Write((ushort)200);
            w.Write((ushort)1); w.Write((ushort)35); w.Write((ushort)60); w.Write((ushort)0); w.Write((ushort)0);
            w.Write((ushort)0); w.Write((ushort)0); w.Write((uint)0);
            w.Write(Fixed("Makati", 32)); w.Write(Fixed("Metro Manila", 32)); w.Write(Fixed("", 32)); w.Write(Fixed("PH", 2));
            w.Write(Fixed(driver, 16));
            // The sensor id is 8 bytes decoded from 16 hex digits, followed by its signed 16-bit
            // value. The two further id and value slots after it are written as zeros.
            w.Write(Hex(sensorHex)); w.Write(sensorValue);
            w.Write(new byte[8]); w.Write((short)0);
            w.Write(new byte[8]); w.Write((short)0);
            w.Write((ushort)0xFFFF);
            // Every field has a fixed width, so adding or dropping any write above misaligns the
            // odometer and every other field that follows.
            w.Write(odometerMetres);
            // The message number 1001 travels in the header's payload protocol field; the payload
            // itself begins with the trigger.
            return Framed(ms.ToArray(), sequence, 1001);
        }

        /// <summary>A device's acknowledgement of a command (message 255) naming the command's sequence number.</summary>
        public static byte[] M2MCommandAck(ushort sequence, ushort commandSequence)
        {
            var payload = new byte[4];
            // The command's sequence fills the first two bytes of a four-byte payload, and the
            // last two bytes stay zero.
            BitConverter.GetBytes(commandSequence).CopyTo(payload, 0);
            return Framed(payload, sequence, 255);
        }

        public static byte[] M2Mv2(ushort sequence, uint sender, DateTime fixUtc, double lat, double lon)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // 32 is the full packet length: 30 bytes written up to the last ushort, plus the
            // two-byte CRC appended below.
            w.Write((byte)0x02); w.Write((byte)0x01); w.Write((ushort)32); w.Write(sequence); w.Write(sender);
            w.Write((uint)(fixUtc - new DateTime(1970, 1, 1)).TotalSeconds);
            w.Write((int)(lat * 1e7)); w.Write((int)(lon * 1e7));
            w.Write((short)12); w.Write((ushort)50); w.Write((ushort)180); w.Write((ushort)1);
            byte[] body = ms.ToArray();
            // The CRC covers every byte written so far and is appended to the same stream. ToArray
            // is therefore called again so the result includes it.
            w.Write(Crc(body));
            return ms.ToArray();
        }

        private static byte[] Fixed(string s, int length)
        {
            var b = new byte[length];
            // ASCII bytes are zero-padded to the given width. A string longer than the width makes
            // CopyTo throw.
            Encoding.ASCII.GetBytes(s).CopyTo(b, 0);
            return b;
        }

        private static byte[] Hex(string hex)
        {
            // Two hex digits make one byte. With an odd-length string, the last digit is dropped.
            var b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }
    }
}
