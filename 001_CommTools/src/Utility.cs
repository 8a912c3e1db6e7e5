/*
 * Converts text to and from a hex form in which every byte is XORed with the constant mm before
 * being written as two uppercase hex digits, and loads text files as lists of non-empty lines.
 * LoadTextFile detects the file's encoding with FileCoding.GetType before reading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace CommTools
{
    /// <summary>
    /// 数据序列化相关辅助方法
    /// </summary>
    public class Utility
    {
        #region 静态方法

        private const byte mm = 0x41;//65

        /// <summary>
        /// 将字符串转换为十六进制字符串，传入参数为GB2312编码
        /// </summary>
        /// <param name="text">要转换的字符串</param>
        /// <returns></returns>
        public static string TextToHexString(string text)
        {
            // Bytes come from Encoding.Default, so the same text can give different hex where the
            // default encoding differs.
            return BytesToHex(System.Text.Encoding.Default.GetBytes(text));
        }


        /// <summary>
        /// 将字节数组转换成十六进制的字符串
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <returns></returns>
        public static string BytesToHex(byte[] buffer)
        {
            string strBuffer = "";
            for (int i = 0; i < buffer.Length; i++)
            {
                // Byte 0x30 becomes 0x30 ^ 0x41 = 0x71 and is written as "71".
                strBuffer += (buffer[i] ^ mm).ToString("X2");
            }
            return strBuffer;
        }

        /// <summary>
        ///  十六进制字符串转换为ANSI字符串传回
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static string HexStringToANSIString(string hex)
        {

            if (hex.Length < 2) return "";
            // An odd trailing character is ignored, and a pair that is not valid hex becomes a
            // zero byte; "71" decodes back to 0x30.
            byte[] comBuffer = new byte[hex.Length / 2];
            for (int j = 0; j < hex.Length / 2; j++)
            {
                string s = hex.Substring(j * 2, 2);
                try
                {
                    byte temp = Convert.ToByte(s, 16);
                    comBuffer[j] = (byte)(temp ^ mm);
                }
                catch
                {
                    comBuffer[j] = 0;
                }
            }

            return System.Text.Encoding.Default.GetString(comBuffer);

        }
        #endregion

        #region 编码



        public static string[] LoadTextFile(string fn)
        {
            if (!File.Exists(fn)) return null;
            try
            {
                string s = File.ReadAllText(fn, FileCoding.GetType(fn));
                // Splitting on CR and LF separately leaves an empty entry between them in CRLF
                // text; removing from the end backward keeps indices valid while every empty
                // entry, including real blank lines, is dropped.
                List<string> sl = new List<string>( s.Split(new char[] { '\r', '\n' }));
                for (int i = sl.Count - 1; i >= 0; i--)
                {
                    if (sl[i] == "") sl.RemoveAt(i);
                }
                return sl.ToArray();
            }
            catch
            {
                // A missing file and any read error both give null.
                return null;
            }
        }

        #endregion

    }
}
