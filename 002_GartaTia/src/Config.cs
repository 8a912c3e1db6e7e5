/*
 * Holds one process-wide Config with a hint string and three user fields, read from and written to
 * an XML file through XmlSerializer.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace GartaTia
{
    public class Config
    {
        private string FileName;
        /// <summary>
        /// 构造函数
        /// </summary>
        private Config()
        {
            // Loadconfigs replaces this base-folder path with its own argument on every path.
            FileName = AppDomain.CurrentDomain.BaseDirectory + "\\SHMusicPlayerreg.xml";

            this.Hint = "此文件由计算机自动维护，手动修改将导致程序无法启动";
            this.sEmail = "你的QQ邮箱@qq.com";
            this.sName = "张三";
            this.sRegCode = "";
        }

        /// <summary>
        /// 配置文件结构描述，由系统自动写入，不需用户系人为修改
        /// </summary>
        public string Hint
        {
            set;
            get;
        }

        public string sEmail
        {
            set;
            get;
        }
        public string sName
        {
            set;
            get;
        }
        public string sRegCode
        {
            set;
            get;
        }

        private static Config config;
        /// <summary>
        /// 从指定的文件加载。不存在就构造该文件。
        /// </summary>
        /// <param name="_FileName"></param>
        /// <returns></returns>
        static public Config Loadconfigs(string _FileName)
        {
            // Once set, the cached instance is returned for every later call, even with a
            // different file name, so only the first path takes effect.
            if (config != null)
                return config;
            // A missing file is not created here; Save creates it later.
            if (!File.Exists(_FileName))
            {
                config = new Config();
                config.FileName = _FileName;
                return config;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(Config));
            try
            {
                using (FileStream file = File.Open(_FileName, FileMode.Open, FileAccess.Read))
                {
                    config = serializer.Deserialize(XmlReader.Create(file)) as Config;
                    // FileName is private, so XmlSerializer neither writes nor reads it; it is set
                    // from the argument after each load.
                    config.FileName = _FileName;
                    file.Dispose();
                    file.Close();
                    return config;
                }
            }
            catch
            {
                // Any read or parse error falls back to defaults, which are cached just as a
                // successful load is.
                config = new Config();
                config.FileName = _FileName;
                return config;
            }
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        public void Save()
        {
            // Exceptions from File.Create or serialization reach the caller.
            using (FileStream stream = File.Create(FileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Config));
                serializer.Serialize(stream, this);
                stream.Close();
            }
        }
    }
}
