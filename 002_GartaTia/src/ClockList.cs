/*
 * Keeps a table of timed broadcast slots, each a ClockItem with a start second, an audio file
 * path, volume, duration and an enabled flag, and stores the table as XML through XmlSerializer.
 * Load reads the file, or starts from an empty table when the file is missing or unreadable, and
 * then always passes the result through LegalSects. LegalSects forces exactly 48 half-hour slots,
 * gives any slot whose audio file is missing a default path under a Female or Male folder, and
 * renumbers SN. Save writes the object back to the file, including its public FileName field.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;

namespace GartaTia
{
    /// <summary>
    /// 广播插播任务时段
    /// </summary>
    [Serializable]
    public class ClockItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults are enabled, start at second 0, an empty file name, volume 80 and duration
        /// 2800. Used goes through its setter and raises PropertyChanged, but no handler can be
        /// attached yet.
        /// </summary>
        public ClockItem()
        {
            Used = true;
            time = 0;
            filename = "";
            volume = 80;
            duration = 2800;
        }

        /// <summary>
        /// 顺序号
        /// </summary>
        private int sn;
        /// <summary>
        /// 顺序号
        /// </summary>
        public int SN
        {
            get
            {
                return sn;
            }
            set
            {
                sn = value;
                // Each setter raises PropertyChanged with the property name even when the value is
                // unchanged, so bound views refresh on every assignment.
                OnPropertyChanged(new PropertyChangedEventArgs("SN"));
            }
        }

        /// <summary>
        /// 起始时间，以秒表示，如 01:15:25 的值为(1*3600+15*60+25=4525)
        /// </summary>
        private int time;
        /// <summary>
        /// 起始时间，以秒表示，如 01:15:25 的值为(1*3600+15*60+25=4525)
        /// </summary>
        public int Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Time"));
            }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        private string filename;
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FileName"));
            }
        }

        /// <summary>
        /// 是否选用
        /// </summary>
        private bool used;
        /// <summary>
        /// 是否选用
        /// </summary>
        public bool Used
        {
            get
            {
                return used;
            }
            set
            {
                used = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Used"));
            }
        }

        /// <summary>
        /// 插播时长，以秒为单位
        /// </summary>
        private int duration;
        /// <summary>
        /// 插播时长，以秒为单位
        /// </summary>
        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Duration"));
            }
        }
        /// <summary>
        /// 音量
        /// </summary>
        private int volume;
        /// <summary>
        /// 音量
        /// </summary>
        public int Volume
        {
            get
            {
                return volume;
            }

            set
            {
                volume = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Volume"));
            }
        }

        /// <summary>
        /// CLOCK 插播任务发生改变的事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性发生改变
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>
    /// 广播任插播任务表，Clock.xml
    /// </summary>
    [Serializable]
    public class ClockList
    {

        /// <summary>
        /// 最大插播任务数量
        /// </summary>
        const int MAXSECTS = 48;

        /// <summary>
        /// 返回或存放插播任务表的文件名
        /// </summary>
        public string FileName;
        /// <summary>
        /// 插播任务顺序号列表
        /// </summary>
        public List<ClockItem> Items;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ClockList()
        {
            // Items is never null after construction, which SetNumber and LegalSects rely on.
            Items = new List<ClockItem>();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="file">文件名</param>
        public ClockList(string file)
        {
            Items = new List<ClockItem>();
            FileName = file;
        }

        /// <summary>
        /// 重排插播任务顺序号(1,2,3,……)
        /// </summary>
        public void SetNumber()
        {
            // SN is rewritten as the 1-based list position, so after removals or inserts it
            // matches list order again; an empty list is left untouched.
            for (int i = 0; i < Items.Count; i++)
                Items[i].SN = i + 1;
        }

        /// <summary>
        /// 清除多余和补充不足的插播任务
        /// </summary>
        public void LegalSects(bool female = true)
        {
            int i;
            ClockItem item;

            //清除多余的广播
            i = Items.Count - 1;
            // Trimming works from the end, so entries 0..47 keep their positions and data; a table
            // of 50 loses its last two.
            while (i >= MAXSECTS)
            {
                Items.RemoveAt(i);
                i--;
            }

            //补充不足的广播
            i = Items.Count;
            // Only the missing slots from the current count up to index 47 are created; existing
            // entries keep their own Time.
            while (i < MAXSECTS)
            {
                item = new ClockItem();
                // Slot i starts i*1800 seconds after midnight: i=13 gives 23400, hour
                // 23400/3600=6, minute 23400/60%60=30, so the file is ClockFile\Female\0630.mp3.
                item.Time = i * 30 * 60;                    //插播时段起始时间，30分钟

                int f = item.Time / 60 % 60;

                if (female)
                    item.FileName =
                    string.Format(@"ClockFile\Female\{0:00}{1:00}.mp3",
                    item.Time / 3600,
                    f);
                else
                    item.FileName =
                    string.Format(@"ClockFile\Male\{0:00}{1:00}.mp3",
                    item.Time / 3600,
                    f);
                // New slots before index 12 or after 45 start disabled, so 00:00 to 05:30 and
                // 23:00 to 23:30 are off while 06:00 to 22:30 are on; existing entries keep their
                // Used value.
                if (i < 12 || i > 45)
                {
                    item.Used = false;
                }
                Items.Add(item);
                i++;
            }

            i = 0;
            while (i < MAXSECTS)
            {
                // File.Exists resolves these relative paths against the process working directory.
                if (File.Exists(Items[i].FileName))
                {
                    i++;
                    continue;
                }
                ClockItem slot = Items[i];

                // The default path comes from the index, not from slot.Time, and only FileName is
                // replaced: index 47 gives 84600 seconds, hour 23, minute 30, file 2330.mp3.
                int t = i * 30 * 60;                    //插播时段起始时间，30分钟

                int f = t / 60 % 60;

                if (female)
                    slot.FileName =
                    string.Format(@"ClockFile\Female\{0:00}{1:00}.mp3",
                    t / 3600,
                    f);
                else
                    slot.FileName =
                    string.Format(@"ClockFile\Male\{0:00}{1:00}.mp3",
                    t / 3600,
                    f);
                i++;
            }
            SetNumber();
        }

        /// <summary>
        /// 保存插播任务到文件
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                using (FileStream stream = File.Create(FileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ClockList));
                    serializer.Serialize(stream, this);
                    stream.Close();
                }
                return true;
            }
            catch
            {
                // Any exception, such as a null FileName, a missing folder or a serialization
                // error, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// 静态方法。从指定的文件读取插播任务。
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        static public ClockList Load(string FileName, bool female = true)
        {
            // Every path returns a 48-slot table whose FileName is the argument; a fresh default
            // table is not written to disk until Save is called.
            ClockList list = null;
            if (!File.Exists(FileName))
            {
                list = new ClockList(FileName);
                list.FileName = FileName;
                list.LegalSects(female);
                return list;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(ClockList));
            try
            {
                using (FileStream file = File.Open(FileName, FileMode.Open, FileAccess.Read ))
                {
                    list = serializer.Deserialize(XmlReader.Create(file)) as ClockList;
                    // The FileName stored inside the XML is replaced by the path actually read.
                    list.FileName = FileName;
                    list.LegalSects(female);
                    return list;
                }
            }
            catch
            {
                // A null result from the cast also ends here, because the assignment to
                // list.FileName throws.
                list = new ClockList(FileName);
                list.FileName = FileName;
                list.LegalSects(female);
                return list;
            }
        }
    }
}
