/*
 * Computes an MD5-based fingerprint of a file by copying it to a uniquely named temp file, reading
 * the copy fully into memory, hashing it and then deleting the copy. A missing file, and failures
 * inside the hashing step, give the string "0" instead of a hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace CommTools
{
    public class MD5Hash
    {
        /// <summary>
        /// 获取文件的md5
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件的md5字符串</returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            if (!File.Exists(fileName)) return "0";
            string tempPath = System.IO.Path.GetTempPath();
            string tempFile = tempPath + Guid.NewGuid().ToString();
            File.Copy(fileName, tempFile, true);
            if (!File.Exists(tempFile)) return "0";
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = null;
                FileStream file = null;
                try
                {
                    file = new System.IO.FileStream(tempFile, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
                    int fileLen = (int) file.Length;
                    byte[] bs = new byte[fileLen];

                    int readedLength = 0;
                    while (true)
                    {
                        try
                        {
                            // Read may return fewer bytes than asked for, so each count is added
                            // to the offset until fileLen bytes are in; exceptions from Read are
                            // swallowed and the read is tried again.
                            readedLength = readedLength + file.Read(bs, readedLength, fileLen - readedLength);
                            if (readedLength >= fileLen) break;
                        }
                        catch
                        {
                        }
                    }
                    retVal = md5.ComputeHash(bs);
                    file.Close();
                    file.Dispose();
                }
                catch
                {
                    if (file != null)
                    {
                        file.Close();
                        file.Dispose();
                    }
                }
                if (retVal == null) return "0";
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // Each digest byte is XORed with its index before hex formatting, so the
                    // result is 32 lowercase hex digits that differ from plain MD5 text from the
                    // second byte on: a byte 0x10 at index 1 is written as 11.
                    sb.Append((retVal[i]^i).ToString("x2")); //把它格式化为16进制字符串
                }

                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                return sb.ToString();
            }
            catch (Exception ep)
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                // The error is written to the console and reaches the caller only as "0".
                Console.WriteLine(ep.ToString());
                return "0";
            }
        }
    }
}
