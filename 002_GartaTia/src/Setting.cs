/*
 * Holds every program setting as a public property with a default, read from one XML file and
 * written back to it through XmlFile. Because the constructor is private, instances come only from
 * LoadSettings, which records the path that Save writes to.
 */
using System;

namespace GartaTia
{
    /// <summary>
    /// 程序设置，RmtMusicPlayerSet.xml。属性也是参数设置页、远程监控页的绑定源
    /// </summary>
    public class Setting
    {
        // Private, so it is not serialized; LoadSettings sets it.
        private string FileName;

        private Setting()
        {
        }

        //声卡、语音、录音设备
        public string AudioDevice { set; get; } = "";
        public string SpeechVoice { set; get; } = "";
        public string WaveInDevice { set; get; } = "";
        /// <summary>
        /// Integer and bool properties without an initializer, like this one, start at 0 and false;
        /// for example, playcounts starts at 0, meaning no limit.
        /// </summary>
        public int WaveInDeviceID { set; get; }

        //远程监控；ServerIP 为空时不连接
        public int AppId { set; get; }
        public string ChanellDes { set; get; } = "";
        public string Description { set; get; } = "";
        public string User { set; get; } = "";
        public string Password { set; get; } = "";
        public string ServerIP { set; get; } = "";
        public int nConnectPort { set; get; }
        public string DeviceID { set; get; } = "";
        public ushort DSID { set; get; }
        public ushort SSID { set; get; }
        public bool bLinkToSHP { set; get; }
        public bool bCloud { set; get; }
        public bool bShowCmd { set; get; }
        public bool chkAddVol { set; get; }
        public bool chkSubVol { set; get; }
        public string lastPlaycmd { set; get; } = "";
        public string lastVoiceText { set; get; } = "";

        //播放
        /// <summary>报时时音乐音量：0---100</summary>
        public int Amplify { set; get; } = 20;
        /// <summary>淡入淡出时间，毫秒</summary>
        public int moverlaytime { set; get; } = 2000;
        /// <summary>新加音乐的音量：0---100</summary>
        public int musicVol { set; get; } = 80;
        /// <summary>播放数量，0 为不限</summary>
        public int playcounts { set; get; }
        public int todayMusics { set; get; }
        public bool bPlayHint { set; get; }
        public string prehint { set; get; } = "";
        /// <summary>语音速度；-10 -- 10</summary>
        public int voiceRate { set; get; }
        /// <summary>远程语音朗读次数：>= 1</summary>
        public int voicecount { set; get; } = 2;
        /// <summary>报时用女声</summary>
        public bool female { set; get; } = true;
        public bool chkAutoLoadJMB { set; get; }
        public bool chkPlayAtOnce { set; get; }
        public bool chkHide { set; get; }
        public bool chkLocation { set; get; }
        public bool chkShowWave { set; get; } = true;

        //窗口位置、列宽
        public double wleft { set; get; } = 100;
        public double wtop { set; get; } = 100;
        public double wwidth { set; get; } = 900;
        public double wheight { set; get; } = 600;
        public bool wMax { set; get; }
        public int HeadFileLen2 { set; get; } = 300;
        public int HeadFileLen3 { set; get; } = 300;
        public int HeadFileLen4 { set; get; } = 300;

        /// <summary>
        /// 从指定的文件加载。文件不存在或无法读取时用默认值，保存时才写文件。
        /// </summary>
        static public Setting LoadSettings(string _FileName)
        {
            // Any load failure, such as a missing file or bad XML, yields a full set of defaults
            // rather than an exception. The path is kept so the first Save creates the file.
            Setting setting = XmlFile.Load<Setting>(_FileName) ?? new Setting();
            setting.FileName = _FileName;
            return setting;
        }

        /// <summary>
        /// 保存文件；出错时返回 false（关闭程序时在 try 之外调用）
        /// </summary>
        public bool Save()
        {
            // XmlFile.Save overwrites the whole file and turns any exception while writing into
            // false instead of throwing.
            return XmlFile.Save(FileName, this);
        }
    }
}
