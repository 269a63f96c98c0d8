using System;
using System.IO;

namespace Pelvotra.M1.Network
{
    /// <summary>
    /// What a firmware file (fw/*.fw) is built for: its first four bytes, little endian, hold the
    /// TargetDevice value.
    /// </summary>
    public class FWInfo
    {
        public FWInfo(string path)
        {
            FilePath = path;
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] head = new byte[4];
                if (fs.Read(head, 0, 4) < 4)
                {
                    throw new InvalidDataException("Firmware file is too short: " + path);
                }
                TargetDevice = BitConverter.ToUInt32(head, 0);
            }
        }

        public string FilePath { get; private set; }

        public uint TargetDevice { get; private set; }
    }
}
