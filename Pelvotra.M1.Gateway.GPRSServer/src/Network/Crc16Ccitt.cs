/*
 * Computes CRC-16-CCITT with a 256-entry table built once per instance, then one table lookup per
 * input byte. The start value comes from InitialCrcValue, and ComputeChecksumBytes returns the
 * 16-bit result as two bytes in the machine's byte order.
 */
using System;

namespace Pelvotra.M1.Network
{
    /// <summary>Start value of the CRC register.</summary>
    public enum InitialCrcValue
    {
        Zeros = 0,
        NonZero1 = 0xFFFF,
        NonZero2 = 0x1D0F
    }

    /// <summary>
    /// CRC-16-CCITT (polynomial 0x1021, most significant bit first), as the device packets carry it
    /// in their header: the checksum of the payload, written little endian.
    /// </summary>
    public class Crc16Ccitt
    {
        private const ushort Polynomial = 0x1021;
        private readonly ushort[] _table = new ushort[256];
        private readonly ushort _initialValue;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            _initialValue = (ushort)initialValue;
            for (int i = 0; i < _table.Length; i++)
            {
                ushort value = 0;
                // Each entry is the CRC of byte i alone on a zero register. For i = 1, only the
                // last of eight shifts sets bit 15, so the entry is 0x1021.
                ushort a = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                {
                    if (((value ^ a) & 0x8000) != 0)
                    {
                        value = (ushort)((value << 1) ^ Polynomial);
                    }
                    else
                    {
                        value <<= 1;
                    }
                    a <<= 1;
                }
                _table[i] = value;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = _initialValue;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Shifts the register left by a byte, casting away bits past 16, and folds in the
                // table entry for its old high byte XOR the input. Empty input returns the start
                // value.
                crc = (ushort)((crc << 8) ^ _table[((crc >> 8) ^ bytes[i]) & 0xFF]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }
    }
}
