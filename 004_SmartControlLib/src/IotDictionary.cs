/*
 * Holds named values as raw byte arrays, with text stored as UTF-8, and turns them into a flat
 * big-endian binary frame that can also be rendered as a hex string and parsed back. GetBytes
 * writes a 12-byte header (flag, total length, entry count) and then each name and value with a
 * 4-byte length prefix, filling in the length field only after every entry is written.
 * ConvertBytesToIotDictionary reads the same layout and returns null when the flag, declared
 * length, entry count or any entry length fails its check. Sender and receiver must use the same
 * flag for a frame to parse. ToString builds a readable summary that shows some entries as byte
 * counts instead of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace SmartControlLib
{
    public class IotDictionary
    {
        /// <summary>
        /// Uses the default case-sensitive string comparer, so names that differ only in case are
        /// separate entries.
        /// </summary>
        public Dictionary<string, byte[]> mDictionary = null;
        /// <summary>
        /// Written as the first four bytes of every frame; the constructor always replaces this
        /// initial value.
        /// </summary>
        private int flag = 0x5A5A5A5A;

        public IotDictionary(int _flag)
        {
            mDictionary = new Dictionary<string, byte[]>();
            flag = _flag;
        }

        public void Clear()
        {
            if (mDictionary != null) mDictionary.Clear();
        }

        public void AddNameValue(string name, string value)
        {
            // Indexer assignment replaces any earlier value for the same name instead of throwing
            // as Dictionary.Add would.
            mDictionary[name] = Encoding.UTF8.GetBytes(value);
        }

        public void AddNameValue(string name, char[] value)
        {
            mDictionary[name] = Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Stores the stream's full contents, read from its start whatever its current position.
        /// </summary>
        public void AddNameValue(string name, Stream value)
        {
            MemoryStream buffer = new MemoryStream();
            // Setting Position needs a seekable stream; a non-seekable one throws
            // NotSupportedException here.
            value.Position = 0;
            value.CopyTo(buffer);
            mDictionary[name] = buffer.ToArray();
        }

        public void AddNameValue(string name, byte[] value)
        {
            // Stores the caller's array reference, so later changes to that array show up in the
            // dictionary and in GetBytes.
            mDictionary[name] = value;
        }

        public void DeleteName(string Name)
        {
            // Deleting a name that is not present does nothing.
            if (mDictionary.Keys.Contains(Name)) mDictionary.Remove(Name);
        }

        public string GetValue(string Name)
        {
            if (mDictionary.Keys.Contains(Name))
            {
                // Every value is decoded as UTF-8, including values added as raw bytes or streams;
                // invalid byte sequences become replacement characters.
                char[] chars = Encoding.UTF8.GetChars(mDictionary[Name]);
                return new string(chars);
            }
            else return null;
        }

        public byte[] GetValueArray(string Name)
        {
            // Returns the stored array itself, so changes made by the caller alter the entry.
            if (mDictionary.Keys.Contains(Name)) return mDictionary[Name];
            else return null;
        }

        public string[] GetNames()
        {
            return mDictionary.Keys.ToArray();
        }

        public override string ToString()
        {
            // Each entry is appended with a trailing CRLF, and the first one follows straight
            // after the colon with no line break.
            string result = mDictionary.Keys.Count.ToString() + " Items :";
            string cmd = GetValue("cmd");
            foreach (string name in mDictionary.Keys)
            {
                // These two names always hold binary data, so only their length in bytes is
                // printed.
                if (name == "stream")
                {
                    byte[] data = GetValueArray(name);
                    result = result + name + string.Format("= 字节流数据: {0}字节\r\n", data.Length);
                }
                else if (name == "deviceinfo")
                {
                    byte[] data = GetValueArray(name);
                    result = result + name + string.Format("= 设备信息流: {0}字节\r\n", data.Length);
                }
                else if (name == "value")
                {
                    // A value is shown as a byte count only when cmd is DEVSTATE, type is SI or
                    // SO, and sitype names anything other than TEXT; every other case prints it
                    // decoded as text.
                    if (cmd != null && cmd == IotMonitorProtocol.DEVSTATE)
                    {
                        string type = GetValue("type");
                        string sitype = GetValue("sitype");
                        bool isBinary;
                        if (type != null && sitype != null && (type == DeviceType.SI.ToString() || type == DeviceType.SO.ToString()))
                            isBinary = sitype != StreamType.TEXT.ToString();
                        else
                            isBinary = false;
                        if (isBinary)
                        {
                            byte[] data = GetValueArray(name);
                            result = result + name + string.Format("= 字节流: {0}字节\r\n", data.Length);
                        }
                        else result = result + name + "=" + GetValue(name) + "\r\n";
                    }
                    else result = result + name + "=" + GetValue(name) + "\r\n";
                }
                else
                {
                    result = result + name + "=" + GetValue(name) + "\r\n";
                }
            }
            return result;
        }

        private void WriteInt(Stream stream, int i)
        {
            // Big-endian order: 0x01020304 is written as 01 02 03 04.
            stream.WriteByte((byte)((i >> 24) & 0xFF));
            stream.WriteByte((byte)((i >> 16) & 0xFF));
            stream.WriteByte((byte)((i >> 8) & 0xFF));
            stream.WriteByte((byte)(i & 0xFF));
        }

        public byte[] GetBytes()
        {
            MemoryStream ms = new MemoryStream();
            WriteInt(ms, flag);
            // Placeholder for the total frame length, which is patched into bytes 4 to 7 once all
            // entries are written.
            WriteInt(ms, 0);
            WriteInt(ms, mDictionary.Count);
            // Entries are written in the dictionary's enumeration order.
            foreach (string name in mDictionary.Keys)
            {
                byte[] data = Encoding.UTF8.GetBytes(name);
                int len = data.Length;
                WriteInt(ms, len);
                ms.Write(data, 0, len);
                data = mDictionary[name];
                len = data.Length;
                WriteInt(ms, len);
                ms.Write(data, 0, len);
            }
            byte[] buffer = ms.ToArray();
            int total = buffer.Length;
            // The total includes the 12-byte header; one entry "cmd" holding "x" gives 12 + (4+3)
            // + (4+1) = 24, so bytes 4 to 7 become 00 00 00 18.
            buffer[4] = (byte)((total >> 24) & 0xFF);
            buffer[5] = (byte)((total >> 16) & 0xFF);
            buffer[6] = (byte)((total >> 8) & 0xFF);
            buffer[7] = (byte)(total & 0xFF);
            return buffer;
        }

        public string GetHexString()
        {
            byte[] buffer = GetBytes();
            StringBuilder sb = new StringBuilder(buffer.Length * 2);
            for (int i = 0; i < buffer.Length; i++)
            {
                // Two uppercase hex digits per byte, so the string is twice the frame length.
                sb.Append(buffer[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static IotDictionary ConvertBytesToIotDictionary(string HexString, int _flag)
        {
            // A trailing odd character is ignored, and a non-hex pair makes byte.Parse throw
            // FormatException.
            byte[] buffer = new byte[HexString.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = byte.Parse(HexString.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
            }
            return ConvertBytesToIotDictionary(buffer, _flag);
        }

        private static int ReadInt(Stream Stream)
        {
            int b0 = Stream.ReadByte();
            // ReadByte returns -1 past the end, and adding 256 turns that into 255, so a read with
            // all four bytes missing yields -1.
            if (b0 < 0) b0 += 256;
            int b1 = Stream.ReadByte();
            if (b1 < 0) b1 += 256;
            int b2 = Stream.ReadByte();
            if (b2 < 0) b2 += 256;
            int b3 = Stream.ReadByte();
            if (b3 < 0) b3 += 256;
            return (b0 << 24) + (b1 << 16) + (b2 << 8) + b3;
        }

        public static IotDictionary ConvertBytesToIotDictionary(byte[] buffer, int _flag)
        {
            // Anything shorter than the 12-byte header is rejected.
            if (buffer.Length < 12) return null;
            MemoryStream ms = new MemoryStream(buffer);
            int value = ReadInt(ms);
            if (_flag != value) return null;
            value = ReadInt(ms);
            // The declared length may not exceed the buffer, but trailing bytes beyond the entries
            // are not checked.
            if (buffer.Length < value) return null;
            int count = ReadInt(ms);
            // More than 100 entries is rejected, while a negative count yields an empty dictionary
            // because the loop never runs.
            if (count > 100) return null;
            int n = 0;
            IotDictionary dict = new IotDictionary(_flag);
            while (n < count)
            {
                n++;
                value = ReadInt(ms);
                // Each length must fit in the bytes that remain, so the following Read fills the
                // whole array; a negative length, such as one read past the end, rejects the
                // frame.
                if (value < 0 || value > ms.Length - ms.Position) return null;
                byte[] data = new byte[value];
                ms.Read(data, 0, value);
                string name = Encoding.UTF8.GetString(data);
                value = ReadInt(ms);
                if (value < 0 || value > ms.Length - ms.Position) return null;
                data = new byte[value];
                ms.Read(data, 0, value);
                // If a name appears twice, the later value overwrites the earlier one.
                dict.mDictionary[name] = data;
            }
            return dict;
        }
    }
}
