/*
 * Appends one line of text, UTF-8 encoded and ended with CRLF, to a file opened in append mode
 * with write sharing, so other writers can hold it at the same time. Failed attempts are retried
 * up to 20 times with a 100 ms pause after each, and after the last failure the method returns
 * without reporting it.
 */
using System.Linq;
using System.Text;
using System.IO;

namespace CommTools
{
    public class FileShareReadWrite
    {
        public static void ShareWriteAppend( string content, string FileName)
        {
            bool writeSuccess = false;
            int tryCount = 0;
            while (writeSuccess == false && tryCount < 20)
            {
                // A failure to open, e.g. while another writer holds the file without sharing, is
                // retried like a failed write.
                FileStream fs = null;
                try
                {
                    // FileMode.Append creates the file if it does not exist.
                    fs = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.Write);
                    if (fs.CanWrite)
                    {
                        byte[] datas = Encoding.UTF8.GetBytes(content + "\r\n");
                        if (datas.Length > 0)
                        {
                            fs.Write(datas, 0, datas.Length);
                            fs.Flush();
                        }
                        writeSuccess = true;
                    }
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    tryCount++;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
        }
    }
}
