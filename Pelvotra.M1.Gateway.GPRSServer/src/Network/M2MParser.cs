using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Pelvotra.M1.Network
{
    /// <summary>One field of an M2M payload: its name, the bytes it was read from and its value.</summary>
    public class M2MDataField
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public byte[] BytesSource { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Reads M2M payloads by message id (the payload protocol of the packet header). The layout of
    /// each message is kept in the plain data file M2MFormats.txt beside the service: one field a
    /// line, "msg_id[,msg_id...] name type [length]", in payload order, little endian. Types: u8, u16, u32,
    /// i16, i32, ascii, hex (ascii and hex take a byte length, or * for the rest of the payload).
    /// </summary>
    public static class M2MParser
    {
        public const string FormatsFileName = "M2MFormats.txt";

        private class FieldFormat
        {
            public string Name;
            public string Type;
            public int Length;
        }

        private static readonly object _lock = new object();
        private static Dictionary<ushort, List<FieldFormat>> _formats = new Dictionary<ushort, List<FieldFormat>>();

        /// <summary>Loads the formats from M2MFormats.txt in the folder of the running program.</summary>
        public static void LoadFormats()
        {
            LoadFormats(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Assembly.GetExecutingAssembly().Location), FormatsFileName));
        }

        public static void LoadFormats(string path)
        {
            var formats = new Dictionary<ushort, List<FieldFormat>>();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                {
                    throw new FormatException(path + ":" + lineNo + ": expected \"msg_id name type [length]\"");
                }
                var field = new FieldFormat { Name = parts[1], Type = parts[2].ToLower(), Length = FixedLength(parts[2].ToLower()) };
                if (field.Length == 0)
                {
                    if (parts.Length < 4)
                    {
                        throw new FormatException(path + ":" + lineNo + ": " + field.Type + " needs a length");
                    }
                    field.Length = parts[3] == "*" ? -1 : int.Parse(parts[3]);
                }
                else if (field.Length < 0)
                {
                    throw new FormatException(path + ":" + lineNo + ": unknown type " + parts[2]);
                }
                foreach (string id in parts[0].Split(','))
                {
                    ushort msgId = ushort.Parse(id);
                    if (!formats.ContainsKey(msgId))
                    {
                        formats[msgId] = new List<FieldFormat>();
                    }
                    formats[msgId].Add(field);
                }
            }
            lock (_lock)
            {
                _formats = formats;
            }
        }

        private static int FixedLength(string type)
        {
            switch (type)
            {
                case "u8": return 1;
                case "u16":
                case "i16": return 2;
                case "u32":
                case "i32": return 4;
                case "ascii":
                case "hex": return 0;
                default: return -1;
            }
        }

        public static bool HasFormat(ushort msgId)
        {
            lock (_lock)
            {
                return _formats.ContainsKey(msgId);
            }
        }

        /// <summary>The fields of a payload, or null when the message id has no format or the payload is too short for it.</summary>
        public static List<M2MDataField> Parse(ushort msgId, byte[] payload)
        {
            List<FieldFormat> format;
            lock (_lock)
            {
                if (!_formats.TryGetValue(msgId, out format))
                {
                    return null;
                }
            }
            var result = new List<M2MDataField>();
            int offset = 0;
            foreach (FieldFormat f in format)
            {
                int length = f.Length < 0 ? payload.Length - offset : f.Length;
                if (length < 0 || offset + length > payload.Length)
                {
                    return null;
                }
                byte[] bytes = new byte[length];
                Array.Copy(payload, offset, bytes, 0, length);
                offset += length;
                result.Add(new M2MDataField { Name = f.Name, Type = f.Type, BytesSource = bytes, Value = ReadValue(f.Type, bytes) });
            }
            return result;
        }

        private static object ReadValue(string type, byte[] bytes)
        {
            switch (type)
            {
                case "u8": return bytes[0];
                case "u16": return BitConverter.ToUInt16(bytes, 0);
                case "i16": return BitConverter.ToInt16(bytes, 0);
                case "u32": return BitConverter.ToUInt32(bytes, 0);
                case "i32": return BitConverter.ToInt32(bytes, 0);
                case "hex": return BitConverter.ToString(bytes).Replace("-", string.Empty);
                default: return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
            }
        }
    }
}
