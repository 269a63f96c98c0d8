using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// The 20-byte header of a device packet (all numbers little endian), laid out as the server
    /// builds its own packets (CreateM2MACK, CreateConsoleCommand):
    /// 0 protocol version (2), 2 sequence number (2), 4 payload protocol (2), 6 packet length incl.
    /// header (2), 8 reserved/flags (2), 10 CRC-16-CCITT of the payload (2), 12 sender id (4),
    /// 16 sent time, seconds since 1970 UTC (4).
    /// </summary>
    public class M1DataHeader
    {
        public const int LENGTH = 20;

        internal M1DataHeader(byte[] source)
        {
            BytesProtocolVersion = Slice(source, 0, 2);
            BytesSequenceNumber = Slice(source, 2, 2);
            BytesPayloadProtocol = Slice(source, 4, 2);
            BytesPacketLength = Slice(source, 6, 2);
            BytesReserved = Slice(source, 8, 2);
            BytesCRC = Slice(source, 10, 2);
            BytesSenderID = Slice(source, 12, 4);
            BytesSentTime = Slice(source, 16, 4);
        }

        public byte[] BytesProtocolVersion { get; private set; }
        public byte[] BytesSequenceNumber { get; private set; }
        public byte[] BytesPayloadProtocol { get; private set; }
        public byte[] BytesPacketLength { get; private set; }
        public byte[] BytesReserved { get; private set; }
        public byte[] BytesCRC { get; private set; }
        public byte[] BytesSenderID { get; private set; }
        public byte[] BytesSentTime { get; private set; }

        /// <summary>The time the device sent the packet (UTC).</summary>
        public DateTime GetActualTimeStamp()
        {
            return Utilities.GetActualTimeStampUTC(BitConverter.ToUInt32(BytesSentTime, 0));
        }

        private static byte[] Slice(byte[] source, int offset, int length)
        {
            byte[] result = new byte[length];
            if (offset < source.Length)
            {
                Array.Copy(source, offset, result, 0, Math.Min(length, source.Length - offset));
            }
            return result;
        }
    }

    /// <summary>
    /// A framed packet from a device: header (see M1DataHeader), payload and, for text packets,
    /// a terminator (the last bytes of the packet; " EOF" closes a message). Payload protocol 0 is
    /// a text report, 2 a part of a device log and 3 the start of a new device log (log type in
    /// reserved byte 9); any other value is an M2M message whose fields M2MParser reads. Bit 0 of
    /// reserved byte 8 asks for an acknowledgement. Data shorter than a header that does not start
    /// like one is no packet at all: the constructor throws.
    /// </summary>
    public class M1Data : IDisposable
    {
        /// <summary>Bytes some firmware sends back in place of a packet (the modem's end-of-message character).</summary>
        public enum SimMessageTerminator : byte
        {
            I = 0x1A
        }

        public const ushort PAYLOAD_TEXT = 0;
        public const ushort PAYLOAD_LOG = 2;
        public const ushort PAYLOAD_LOG_INDEX = 3;

        private static readonly byte[] EOF = Encoding.ASCII.GetBytes("EOF");

        private List<M2MDataField> _m2mDataFields;

        public M1Data(byte[] data, int terminatorLength)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // trailing zero bytes are receive-buffer padding
            int length = data.Length;
            while (length > 0 && data[length - 1] == 0)
            {
                length--;
            }

            IsValidProtocol = data.Length >= 2 && IsKnownProtocolVersion(data[0], data[1]);

            if (length > 0 && length < M1DataHeader.LENGTH && !IsValidProtocol)
            {
                throw new FormatException("Data is too short for a packet header (" + length + " bytes).");
            }

            Header = new M1DataHeader(data);
            PacketLength = BitConverter.ToUInt16(Header.BytesPacketLength, 0);
            IsValidHeader = IsValidProtocol && data.Length >= M1DataHeader.LENGTH && PacketLength >= M1DataHeader.LENGTH;
            IsValidPacketLength = IsValidHeader && data.Length >= PacketLength;

            if (length == 0)
            {
                BytesSource = new byte[0];
            }
            else
            {
                // keep padding that belongs to the packet itself
                if (IsValidPacketLength && length < PacketLength)
                {
                    length = PacketLength;
                }
                BytesSource = new byte[IsValidPacketLength ? PacketLength : length];
                Array.Copy(data, 0, BytesSource, 0, BytesSource.Length);
            }

            SequenceNumber = BitConverter.ToUInt16(Header.BytesSequenceNumber, 0);
            PayloadProtocol = BitConverter.ToUInt16(Header.BytesPayloadProtocol, 0);
            SenderID = IsValidHeader ? BitConverter.ToUInt32(Header.BytesSenderID, 0).ToString() : null;

            byte[] packetPayload = new byte[0];
            if (IsValidPacketLength)
            {
                packetPayload = new byte[PacketLength - M1DataHeader.LENGTH];
                Array.Copy(BytesSource, M1DataHeader.LENGTH, packetPayload, 0, packetPayload.Length);
                ushort crc = new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksum(packetPayload);
                IsValidCRC = crc == BitConverter.ToUInt16(Header.BytesCRC, 0);
            }

            Payload = packetPayload;
            BytesTerminator = new byte[0];
            if (!IsM2MFormat && terminatorLength > 0 && packetPayload.Length >= terminatorLength)
            {
                BytesTerminator = new byte[terminatorLength];
                Array.Copy(packetPayload, packetPayload.Length - terminatorLength, BytesTerminator, 0, terminatorLength);
                if (Contains(BytesTerminator, EOF))
                {
                    Payload = new byte[packetPayload.Length - terminatorLength];
                    Array.Copy(packetPayload, 0, Payload, 0, Payload.Length);
                }
            }

            PayloadString = Encoding.ASCII.GetString(Payload).TrimEnd('\0');
        }

        private static bool IsKnownProtocolVersion(byte low, byte high)
        {
            // versions 2 and 4 would start like M2M v2 packets (first byte 0x02/0x04)
            return high == 0 && (low == 1 || low == 3);
        }

        private static bool Contains(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
            {
                if (haystack.Skip(i).Take(needle.Length).SequenceEqual(needle))
                {
                    return true;
                }
            }
            return false;
        }

        public M1DataHeader Header { get; private set; }

        /// <summary>The packet's bytes (the data up to the packet length, or the data without its padding when it holds no whole packet).</summary>
        public byte[] BytesSource { get; private set; }

        public string BytesSourceStr
        {
            get { return BitConverter.ToString(BytesSource); }
        }

        public int PacketLength { get; private set; }

        public uint SequenceNumber { get; private set; }

        public ushort PayloadProtocol { get; private set; }

        /// <summary>The sender id of the header, as a number (the last eight digits of the IMEI).</summary>
        public string SenderID { get; private set; }

        public byte[] Payload { get; private set; }

        public string PayloadString { get; private set; }

        public byte[] BytesTerminator { get; private set; }

        /// <summary>The data starts with a known protocol version.</summary>
        public bool IsValidProtocol { get; private set; }

        /// <summary>A whole header with a known protocol version and a packet length of at least the header.</summary>
        public bool IsValidHeader { get; private set; }

        /// <summary>The data holds the whole packet the header announces.</summary>
        public bool IsValidPacketLength { get; private set; }

        public bool IsValidCRC { get; private set; }

        public bool IsValid
        {
            get { return IsValidHeader && IsValidPacketLength && IsValidCRC; }
        }

        /// <summary>The payload is printable text (letters, digits, punctuation, spaces and line breaks).</summary>
        public bool IsValidEncoding
        {
            get { return Payload.All(b => b == '\r' || b == '\n' || b == '\t' || (b >= 0x20 && b < 0x7F)); }
        }

        public bool NeedConfirmation
        {
            get { return (Header.BytesReserved[0] & 0x01) != 0; }
        }

        public bool IsLogMsg
        {
            get { return IsValidHeader && (PayloadProtocol == PAYLOAD_LOG || PayloadProtocol == PAYLOAD_LOG_INDEX); }
        }

        public bool IsFileLogIndex
        {
            get { return IsValidHeader && PayloadProtocol == PAYLOAD_LOG_INDEX; }
        }

        public EDevLogType LogType
        {
            get { return (EDevLogType)Header.BytesReserved[1]; }
        }

        public bool IsM2MFormat
        {
            get { return IsValidHeader && PayloadProtocol != PAYLOAD_TEXT && !IsLogMsg; }
        }

        /// <summary>The M2M fields (msg_id first), or null when the message id has no known format.</summary>
        public List<M2MDataField> M2MDataFields
        {
            get
            {
                if (_m2mDataFields == null && IsM2MFormat && IsValidPacketLength)
                {
                    List<M2MDataField> fields = M2MParser.Parse(PayloadProtocol, Payload);
                    if (fields != null)
                    {
                        fields.Insert(0, new M2MDataField { Name = "msg_id", Type = "u16", BytesSource = Header.BytesPayloadProtocol, Value = PayloadProtocol });
                        _m2mDataFields = fields;
                    }
                }
                return _m2mDataFields;
            }
        }

        public M2MDataField GetM2MField(string name)
        {
            if (M2MDataFields == null)
            {
                return null;
            }
            return M2MDataFields.FirstOrDefault(f => f.Name.ToLower() == name.ToLower());
        }

        /// <summary>The value of an M2M field, or null when the packet has no such field.</summary>
        public object GetM2MFieldValue(string name)
        {
            M2MDataField field = GetM2MField(name);
            return field == null ? null : field.Value;
        }

        /// <summary>Removes the characters that are not printable text.</summary>
        public static string CleanPayloadString(string payload)
        {
            if (payload == null)
            {
                return string.Empty;
            }
            return new string(payload.Where(c => c == '\r' || c == '\n' || c == '\t' || (c >= 0x20 && c < 0x7F)).ToArray());
        }

        public void Dispose()
        {
            _m2mDataFields = null;
        }
    }
}
