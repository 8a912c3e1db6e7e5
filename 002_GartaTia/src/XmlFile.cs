/*
 * Reads and writes one object per file as XML. Every exception becomes null or false, so callers
 * fall back to defaults instead of handling errors.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GartaTia
{
    /// <summary>
    /// Setting、Musics、MusicLast 共用的 XML 文件读写
    /// </summary>
    static class XmlFile
    {
        /// <summary>
        /// 从文件读取；文件不存在或无法读取时返回 null
        /// </summary>
        public static T Load<T>(string fileName) where T : class
        {
            try
            {
                using (FileStream file = File.Open(fileName, FileMode.Open, FileAccess.Read))
                    return new XmlSerializer(typeof(T)).Deserialize(XmlReader.Create(file)) as T;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 写入文件（覆盖）；出错时返回 false
        /// </summary>
        public static bool Save(string fileName, object o)
        {
            try
            {
                // The serializer uses the runtime type of o, and File.Create empties any existing
                // file before writing.
                using (FileStream stream = File.Create(fileName))
                    new XmlSerializer(o.GetType()).Serialize(stream, o);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
