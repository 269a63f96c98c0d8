using System;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// An M2M version 2 packet (all numbers little endian): 0 kind, 0x02 with a 4-byte sender id
    /// (the last eight IMEI digits) or 0x04 with the full IMEI in 8 bytes; 1 version (1); 2 packet
    /// length incl. CRC (2); 4 sequence number (2); 6 sender id (4 or 8); then one position: fix
    /// time, seconds since 1970 UTC (4), latitude and longitude in 1/10,000,000 degree (4 + 4),
    /// altitude in metres (2, signed), speed (2), direction (2), report trigger (2); last the
    /// CRC-16-CCITT (start 0xFFFF) of all bytes before it (2).
    /// </summary>
    public class M2Mv2
    {
        public const byte KIND_SHORT_ID = 0x02;
        public const byte KIND_FULL_IMEI = 0x04;
        public const byte VERSION = 0x01;
        public const byte ACK_FLAG = 0x80;
        private const int POSITION_LENGTH = 20;

        private readonly byte[] _data;

        public M2Mv2(byte[] data)
        {
            _data = data ?? new byte[0];
            IsValidProtocol = IsM2Mv2(_data);
            if (!IsValidProtocol)
            {
                return;
            }
            IsFullImei = _data[0] == KIND_FULL_IMEI;
            int idLength = IsFullImei ? 8 : 4;
            MinimumLength = 6 + idLength + POSITION_LENGTH + 2;
            if (_data.Length >= 6 + idLength)
            {
                PacketLength = BitConverter.ToUInt16(_data, 2);
                SequenceNumber = BitConverter.ToUInt16(_data, 4);
                IsValidHeader = PacketLength >= MinimumLength;
            }
            IsValidPacketLength = IsValidHeader && _data.Length >= PacketLength;
            if (IsValidPacketLength)
            {
                byte[] covered = new byte[PacketLength - 2];
                Array.Copy(_data, 0, covered, 0, covered.Length);
                IsValidCRC = new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksum(covered) == BitConverter.ToUInt16(_data, PacketLength - 2);
            }
        }

        /// <summary>The data starts like an M2M v2 packet (kind and version).</summary>
        public static bool IsM2Mv2(byte[] data)
        {
            return data != null && data.Length >= 2 && (data[0] == KIND_SHORT_ID || data[0] == KIND_FULL_IMEI) && data[1] == VERSION;
        }

        public bool IsValidProtocol { get; private set; }

        public bool IsValidHeader { get; private set; }

        public bool IsValidPacketLength { get; private set; }

        public bool IsValidCRC { get; private set; }

        public bool IsValid
        {
            get { return IsValidHeader && IsValidPacketLength && IsValidCRC; }
        }

        public bool IsFullImei { get; private set; }

        public int PacketLength { get; private set; }

        public int MinimumLength { get; private set; }

        public ushort SequenceNumber { get; private set; }

        /// <summary>The sender id: the full IMEI or its last eight digits.</summary>
        public ulong GetFullSenderId()
        {
            if (!IsValidHeader)
            {
                return 0;
            }
            return IsFullImei ? BitConverter.ToUInt64(_data, 6) : BitConverter.ToUInt32(_data, 6);
        }

        /// <summary>The position the packet carries, as a report with one M2M_ReportCompact row.</summary>
        public LocationReport GetLocationReport()
        {
            int p = 6 + (IsFullImei ? 8 : 4);
            uint fixTime = BitConverter.ToUInt32(_data, p);
            ushort trigger = BitConverter.ToUInt16(_data, p + 18);

            var m2m = new M2M_ReportCompact();
            m2m.Fix_TimeStamp = (int)fixTime;
            m2m.Latitude = BitConverter.ToInt32(_data, p + 4) * 0.0000001;
            m2m.Longitude = BitConverter.ToInt32(_data, p + 8) * 0.0000001;
            m2m.Altitude = BitConverter.ToInt16(_data, p + 12);
            m2m.Speed = BitConverter.ToUInt16(_data, p + 14);
            m2m.Direction = BitConverter.ToUInt16(_data, p + 16);
            m2m.Report_Trigger = trigger;

            var lr = new LocationReport();
            lr.DateTime_Received = DateTime.UtcNow;
            lr.Generated_Utc = DateTime.SpecifyKind(Utilities.GetActualTimeStampUTC(fixTime), DateTimeKind.Utc);
            lr.Sequence = SequenceNumber;
            lr.IsGPRS = true;
            lr.HeaderString = ((EM2MReportTrigger)trigger).ToString();
            lr.M2M_ReportCompacts.Add(m2m);
            return lr;
        }

        /// <summary>The acknowledgement the device waits for: kind, version with the ack flag, length 8, sequence number, CRC.</summary>
        public byte[] GetAckMessage()
        {
            byte[] ack = new byte[8];
            ack[0] = IsValidProtocol ? _data[0] : KIND_SHORT_ID;
            ack[1] = (byte)(VERSION | ACK_FLAG);
            Array.Copy(BitConverter.GetBytes((ushort)ack.Length), 0, ack, 2, 2);
            Array.Copy(BitConverter.GetBytes(SequenceNumber), 0, ack, 4, 2);
            byte[] covered = new byte[6];
            Array.Copy(ack, 0, covered, 0, 6);
            Array.Copy(new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksumBytes(covered), 0, ack, 6, 2);
            return ack;
        }
    }
}
