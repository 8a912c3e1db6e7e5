/*
 * Static helpers that write and read values on a BinaryWriter or BinaryReader in a fixed layout.
 * Integers go as big-endian bytes, strings and byte arrays as a 4-byte length followed by the
 * bytes, booleans as one byte and doubles as invariant-culture text. Each Read method mirrors its
 * Write method, so values must be read back in the order and with the types they were written.
 * Failures are swallowed: writes stop silently and reads return 0, false, "" or an empty array.
 * GetBytes and ReadFromBuffer run an object's own WriteToStream or ReadFromStream over an
 * in-memory stream.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;

namespace SmartControlLib
{
    /// <summary>
    /// 流读写类型
    /// </summary>
    public class StreamReadWrite
    {

        public static void WriteBytes(BinaryWriter writer, byte[] buffer)
        {
            try
            {
                int len = 0;
                // A null buffer is written as length 0 and so reads back as an empty array, not
                // null.
                if (buffer != null) len = buffer.Length;
                WriteInt(writer, len);
                if (len > 0) writer.Write(buffer, 0, len);
            }
            catch { }
        }

        public static byte[] ReadBytes(BinaryReader reader)
        {
            try
            {
                int len = ReadInt(reader);
                // A zero or negative length, or a length read that failed and gave 0, yields an
                // empty array.
                if (len > 0)
                {
                    return ReadBlock(reader, len);
                }
                return new byte[0];
            }
            catch { return new byte[0];}
        }

        private static byte[] ReadBlock(BinaryReader reader, int len)
        {
            Stream s = reader.BaseStream;
            // Allocates len bytes up front only when a seekable stream proves that many remain, so
            // a length read from corrupt data cannot force a huge allocation. Otherwise bytes are
            // gathered in 4096-byte chunks until len is reached or the stream ends: len 10000
            // reads 4096, 4096, then 1808. A stream that ends early yields an array shorter than
            // len.
            if (s.CanSeek && len <= s.Length - s.Position)
            {
                byte[] r = new byte[len];
                reader.Read(r, 0, len);
                return r;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                int remaining = len;
                while (remaining > 0)
                {
                    int n = reader.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (n <= 0) break;
                    ms.Write(chunk, 0, n);
                    remaining -= n;
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// byte类型
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="buffer"></param>
        public static void WriteByte(BinaryWriter writer, byte i)
        {
            try
            {
                writer.Write(i);
            }
            catch { }
        }
        /// <summary>
        /// Ushort
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="buffer"></param>
        public static void WriteShort(BinaryWriter writer, ushort i)
        {
            try
            {
                // Big-endian: 0x1234 is written as 0x12 then 0x34, and ReadShort rebuilds it in
                // the same order.
                writer.Write((byte)((i >> 8) & 0xff));
                writer.Write((byte)(i & 0xff));
            }
            catch { }
        }
        /// <summary>
        /// 写入整型，先高后低
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="buffer"></param>
        public static void WriteInt(BinaryWriter writer, int i)
        {
            try
            {
                // Most significant byte first: 0x01020304 is written as 01 02 03 04, and -1 as FF
                // FF FF FF.
                writer.Write((byte)((i >> 24) & 0xff));
                writer.Write((byte)((i >> 16) & 0xff));
                writer.Write((byte)((i >> 8) & 0xff));
                writer.Write((byte)(i & 0xff));
            }
            catch { }
        }
        /// <summary>
        /// 写入字符串
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="str"></param>
        public static void WriteString(BinaryWriter writer, string str)
        {
            try
            {
                // A null string is written as an empty one, so it reads back as "".
                byte[] buffer = Encoding.UTF8.GetBytes(str ?? "");
                int len = buffer.Length;
                WriteInt(writer,len);
                writer.Write(buffer, 0, len);
            }
            catch { }
        }
        public static void WriteBoolean(BinaryWriter writer,bool b)
        {
            try
            {
                writer.Write(b?(byte)1:(byte)0);
            }
            catch { }
        }
        /// <summary>
        /// 写入double类型数据
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="str"></param>
        public static void WriteDouble(BinaryWriter writer, double da)
        {
            try
            {
                // Stored as text in the invariant culture, and ReadDouble parses it the same way, so
                // the decimal mark is a point whatever the culture; the default ToString may not
                // round-trip every digit.
                String str = da.ToString(CultureInfo.InvariantCulture);
                WriteString(writer,str);
            }
            catch { }
        }


        /// <summary>
        /// 读取double数据
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static double ReadDouble(BinaryReader reader)
        {
            try
            {
                String str = ReadString(reader);
                // An empty or malformed string, or a failed read, gives 0.0.
                return double.Parse(str, CultureInfo.InvariantCulture);
            }
            catch { return 0.0; }
        }
        /// <summary>
        /// 读取字节数
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static byte ReadByte(BinaryReader reader)
        {
            try
            {
                // End of stream throws and gives 0.
                int b = reader.ReadByte();
                return (byte)b;
            }
            catch { return 0; }
        }
        public static ushort ReadShort(BinaryReader reader)
        {
            try
            {
                int i = reader.ReadByte();
                if (i < 0) i += 0x100;
                int j = reader.ReadByte();
                if (j < 0) j += 0x100;
                return (ushort)((i << 8) + j);
            }
            catch { return 0; }
        }

        /// <summary>
        /// 读取整数，从高到低读取整数
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static int ReadInt(BinaryReader reader)
        {
            try
            {
                int i = reader.ReadByte();
                if (i < 0) i += 0x100;
                int j = reader.ReadByte();
                if (j < 0) j += 0x100;
                int k = reader.ReadByte();
                if (k < 0) k += 0x100;
                int m = reader.ReadByte();
                if (m < 0) m += 0x100;
                // Reassembles big-endian bytes: 00 00 01 00 gives 256, and FF FF FF FF shifts into
                // the sign bit and gives -1, so negative values written by WriteInt round-trip. If
                // the stream ends partway, the whole value becomes 0.
                return (i << 24) + (j << 16) + (k << 8) + m;
            }catch { return 0; }
        }
        /// <summary>
        /// 读取字符串，先读长度
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static string ReadString(BinaryReader reader)
        {
            try
            {
                // A negative length from corrupt data throws at ReadBlock's allocation on a
                // seekable stream and reads nothing on other streams; either way the result is "".
                int len = ReadInt(reader);
                byte[] buffer = ReadBlock(reader, len);
                return Encoding.UTF8.GetString(buffer);
            }
            catch { return ""; }
        }
        /// <summary>
        /// GetBytes/ReadFromBuffer of the sub-devices and task items: their own stream layout over a
        /// MemoryStream, as MonitorSystemBase does.
        /// </summary>
        internal static byte[] GetBytes(IWriteReadInterface item)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            item.WriteToStream(bw);
            // Closing the writer flushes it into the MemoryStream, and ToArray still works on the
            // closed stream.
            bw.Close();
            return ms.ToArray();
        }
        internal static void ReadFromBuffer(IWriteReadInterface item, byte[] buffer)
        {
            // A null buffer throws from the MemoryStream constructor, and nothing here catches it;
            // read errors are left to the item's ReadFromStream.
            BinaryReader br = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8);
            item.ReadFromStream(br);
            br.Close();
        }
        public static Boolean ReadBoolean(BinaryReader reader)
        {
            try
            {
                int i = reader.ReadByte();
                // Only the byte 1 is true; 0, any other value, or the end of the stream gives
                // false.
                return (i == 1) ? true : false;
            }
            catch { return false; }
        }
    }
}
