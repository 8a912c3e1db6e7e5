/*
 * Holds one process-wide ConfigReg with a hint and three string fields, loaded from and saved to
 * an XML file through XmlSerializer in the same way as Config.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace GartaTia
{
    public class ConfigReg
    {
        private string FileName;
        /// <summary>
        /// 构造函数
        /// </summary>
        private ConfigReg()
        {
            FileName = AppDomain.CurrentDomain.BaseDirectory + "\\RmtMusicPlayer.xml";

            //以下两个属性设置描述提示，并不从系统读取，直接写入类内即可
            this.Hint = "注意：配置文件由系统自动维护，手动修改会导致系统无法工作！";

            // The three fields start as empty strings until a file supplies values.
            this.nID = "";
            this.sVersion = "";
            this.sProductionName = "";
        }

        /// <summary>
        /// 配置文件结构描述，由系统自动写入，不需用户系人为修改
        /// </summary>
        public string Hint
        {
            set;
            get;
        }
        public string nID
        {
            set;
            get;
        }
        public string sVersion
        {
            set;
            get;
        }
        public string sProductionName
        {
            set;
            get;
        }

        private static ConfigReg configreg;
        /// <summary>
        /// 从指定的文件加载。不存在就构造该文件。
        /// </summary>
        /// <param name="_FileName"></param>
        /// <returns></returns>
        static public ConfigReg Loadconfigs(string _FileName)
        {
            // The first loaded instance is cached and returned for all later calls, whatever file
            // name they pass.
            if (configreg != null)
                return configreg;
            if (!File.Exists(_FileName))
            {
                configreg = new ConfigReg();
                configreg.FileName = _FileName;
                return configreg;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigReg));
            try
            {
                // File.Open with only a mode opens the file for reading and writing, so a
                // read-only file fails here and falls to the defaults.
                using (FileStream file = File.Open(_FileName, FileMode.Open))
                {
                    configreg = serializer.Deserialize(XmlReader.Create(file)) as ConfigReg;
                    // FileName is private and not serialized, so it is taken from the argument.
                    configreg.FileName = _FileName;
                    return configreg;
                }
            }
            catch
            {
                // Read or parse errors yield defaults, and these become the cached instance.
                configreg = new ConfigReg();
                configreg.FileName = _FileName;
                return configreg;
            }
        }
        /// <summary>
        /// 保存文件
        /// </summary>
        public void Save()
        {
            // File.Create truncates an existing file; exceptions are not caught here.
            using (FileStream stream = File.Create(FileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigReg));
                serializer.Serialize(stream, this);
                stream.Close();
            }
        }   
    }
}
