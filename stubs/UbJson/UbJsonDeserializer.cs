// Stand-in for the UbJsonSharp library's UBJSON decoder (library not available here; no package serves UBJSON).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace com.rogusdev.UbJsonSharp {

    /// <summary>
    /// Decodes UBJSON (draft 12): objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
    /// i/U/I/l become int, L long, d float, D double, H (high-precision) double (or the digit string
    /// when it does not parse), C and S string, T/F bool, Z null. N (no-op) is skipped. Optimized
    /// containers ($ type and/or # count) are supported. Multi-byte values are big-endian.
    /// </summary>
    public class UbJsonDeserializer {

        public object Deserialize(byte[] data) {
            if (data == null || data.Length == 0) {
                return null;
            }
            int pos = 0;
            byte marker = NextMarker(data, ref pos);
            return ReadValue(data, ref pos, marker);
        }

        static byte NextMarker(byte[] data, ref int pos) {
            byte marker;
            do {
                marker = ReadByte(data, ref pos);
            } while (marker == (byte)'N');
            return marker;
        }

        static byte ReadByte(byte[] data, ref int pos) {
            if (pos >= data.Length) {
                throw new EndOfStreamException("UBJSON data ends unexpectedly");
            }
            return data[pos++];
        }

        static byte[] ReadBytes(byte[] data, ref int pos, int count) {
            if (count < 0 || pos + count > data.Length) {
                throw new EndOfStreamException("UBJSON data ends unexpectedly");
            }
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, pos, result, 0, count);
            pos += count;
            return result;
        }

        static long ReadBigEndian(byte[] data, ref int pos, int size) {
            byte[] bytes = ReadBytes(data, ref pos, size);
            long value = 0;
            for (int i = 0; i < size; i++) {
                value = (value << 8) | bytes[i];
            }
            return value;
        }

        static object ReadValue(byte[] data, ref int pos, byte marker) {
            switch ((char)marker) {
                case 'Z': return null;
                case 'T': return true;
                case 'F': return false;
                case 'i': return (int)(sbyte)ReadByte(data, ref pos);
                case 'U': return (int)ReadByte(data, ref pos);
                case 'I': return (int)(short)ReadBigEndian(data, ref pos, 2);
                case 'l': return (int)ReadBigEndian(data, ref pos, 4);
                case 'L': return ReadBigEndian(data, ref pos, 8);
                case 'd': return BitConverter.Int32BitsToSingle((int)ReadBigEndian(data, ref pos, 4));
                case 'D': return BitConverter.Int64BitsToDouble(ReadBigEndian(data, ref pos, 8));
                case 'C': return ((char)ReadByte(data, ref pos)).ToString();
                case 'S': return ReadString(data, ref pos);
                case 'H': {
                    string digits = ReadString(data, ref pos);
                    double number;
                    if (double.TryParse(digits, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                        return number;
                    }
                    return digits;
                }
                case '[': return ReadArray(data, ref pos);
                case '{': return ReadObject(data, ref pos);
                default:
                    throw new FormatException(string.Format("Unknown UBJSON marker '{0}' at offset {1}", (char)marker, pos - 1));
            }
        }

        static int ReadLength(byte[] data, ref int pos) {
            byte marker = NextMarker(data, ref pos);
            object length = ReadValue(data, ref pos, marker);
            long count;
            if (length is int) {
                count = (int)length;
            } else if (length is long) {
                count = (long)length;
            } else {
                throw new FormatException("UBJSON length is not an integer");
            }
            if (count < 0 || count > int.MaxValue) {
                throw new FormatException("UBJSON length out of range: " + count);
            }
            return (int)count;
        }

        static string ReadString(byte[] data, ref int pos) {
            int length = ReadLength(data, ref pos);
            byte[] bytes = ReadBytes(data, ref pos, length);
            return Encoding.UTF8.GetString(bytes);
        }

        // Reads the optional "$type" and "#count" header of a container. type is 0 when absent,
        // count is -1 when absent.
        static void ReadContainerHeader(byte[] data, ref int pos, out byte type, out int count) {
            type = 0;
            count = -1;
            if (pos < data.Length && data[pos] == (byte)'$') {
                pos++;
                type = ReadByte(data, ref pos);
                if (pos >= data.Length || data[pos] != (byte)'#') {
                    throw new FormatException("UBJSON typed container without a count");
                }
            }
            if (pos < data.Length && data[pos] == (byte)'#') {
                pos++;
                count = ReadLength(data, ref pos);
            }
        }

        static List<object> ReadArray(byte[] data, ref int pos) {
            byte type;
            int count;
            ReadContainerHeader(data, ref pos, out type, out count);
            List<object> list = new List<object>(count > 0 ? count : 4);
            if (count >= 0) {
                for (int i = 0; i < count; i++) {
                    byte marker = type != 0 ? type : NextMarker(data, ref pos);
                    list.Add(ReadValue(data, ref pos, marker));
                }
                return list;
            }
            while (true) {
                byte marker = NextMarker(data, ref pos);
                if (marker == (byte)']') {
                    return list;
                }
                list.Add(ReadValue(data, ref pos, marker));
            }
        }

        static Dictionary<string, object> ReadObject(byte[] data, ref int pos) {
            byte type;
            int count;
            ReadContainerHeader(data, ref pos, out type, out count);
            Dictionary<string, object> map = new Dictionary<string, object>();
            if (count >= 0) {
                for (int i = 0; i < count; i++) {
                    string key = ReadString(data, ref pos);
                    byte marker = type != 0 ? type : NextMarker(data, ref pos);
                    map[key] = ReadValue(data, ref pos, marker);
                }
                return map;
            }
            while (true) {
                // Keys have no type marker; a no-op may stand before a key or the closing brace.
                byte next = NextMarker(data, ref pos);
                if (next == (byte)'}') {
                    return map;
                }
                pos--;
                string key = ReadString(data, ref pos);
                byte marker = NextMarker(data, ref pos);
                map[key] = ReadValue(data, ref pos, marker);
            }
        }
    }
}
