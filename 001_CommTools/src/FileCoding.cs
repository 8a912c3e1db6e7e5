/*
 * Guesses a file's text encoding from its bytes. The whole content is read and tested first for
 * valid UTF-8, with or without the EF BB BF mark, then for the FE FF and FF FE byte-order marks,
 * and otherwise Encoding.Default is returned. The path overload opens the file read-only and
 * delegates to the stream overload; Utility.LoadTextFile uses the result to decode text files.
 */
using System;
using System.IO;
using System.Text;

namespace CommTools
{
    public class FileCoding
    {
        /// <summary>
        /// 给定文件的路径，读取文件的二进制数据，判断文件的编码类型
        /// </summary>
        /// <param name="FILE_NAME">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(string FILE_NAME)
        {
            using (FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read))
            {
                Encoding r = GetType(fs);
                fs.Close();
                return r;
            }
        }
        public static Encoding GetType(FileStream fs)
        {
            byte[] Unicode = new byte[] { 0xFF, 0xFE, 0x41 };
            byte[] UnicodeBIG = new byte[] { 0xFE, 0xFF, 0x00 };
            byte[] UTF8 = new byte[] { 0xEF, 0xBB, 0xBF }; //带BOM
            
            Encoding reVal = Encoding.Default;

            // Closing this reader at the end also closes fs, so a stream passed in cannot be read
            // again afterward.
            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            // Reading starts at the stream's current position; a length beyond int range fails
            // TryParse, leaves i at 0 and reads nothing, which then counts as UTF-8.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // Plain ASCII and an empty file both pass IsUTF8Bytes, so they are reported as UTF-8.
            if (IsUTF8Bytes(ss) || (ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss.Length >= 2 && ss[0] == 0xFE && ss[1] == 0xFF)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss.Length >= 2 && ss[0] == 0xFF && ss[1] == 0xFE)
            {
                reVal = Encoding.Unicode;
            }
            r.Close();
            return reVal;

        }

        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsUTF8Bytes(byte[] data)
        {
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        // The byte is shifted left within its own 8 bits, and each further leading
                        // 1 adds one byte: 0xE4 (1110 0100) ends with the counter at 3, a lead
                        // byte plus two continuation bytes.
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X　
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    // Each continuation byte counts down until the counter is back at 1, ready for
                    // the next lead byte.
                    charByteCounter--;
                }
            }
            // Data ending mid-sequence is not UTF-8.
            if (charByteCounter > 1)
            {
                return false;
            }
            return true;
        }

    }

  
}
