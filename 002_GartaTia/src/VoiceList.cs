/*
 * Keeps a list of spoken announcements, each a VoiceItem with text, time, volume, speech rate,
 * play count and an enabled flag, stored as XML through XmlSerializer. Load returns an empty list
 * when the file is missing or unreadable and, unlike the clock table, applies no fixed slot count
 * or default entries. Sort orders entries by Time by exchanging their contents in place through
 * Copy, then renumbers SN through SetNumber. Items raise PropertyChanged from their setters so
 * bound views can follow edits.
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
    public class VoiceItem : INotifyPropertyChanged
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public VoiceItem()
        {
            // Used, Volume and Rate go through their setters, so Rate passes its clamp; time, text
            // and count are set on the fields directly. Defaults are volume 100, rate -2, time
            // 25200 and two plays.
            Used = true;
            Volume = 100;
            Rate = -2;
            time = 25200;
            text = "";
            count = 2;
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
                // Setters raise PropertyChanged on every assignment, with no check for an
                // unchanged value.
                OnPropertyChanged(new PropertyChangedEventArgs("SN"));
            }
        }

        /// <summary>
        /// 文字
        /// </summary>
        private string text;
        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Text"));
            }
        }

        /// <summary>
        /// 时段
        /// </summary>
        private int time;
        /// <summary>
        /// 时段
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
        /// 音量大小：0---100
        /// </summary>
        private int volume;
        /// <summary>
        /// 音量大小：0---100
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
        /// 是否有效
        /// </summary>
        private bool used;
        /// <summary>
        /// 是否有效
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

        //语音速度
        private int rate;

        /// <summary>
        /// 语音速度；-10 -- 10
        /// </summary>
        public int Rate
        {
            get
            {
                return rate;
            }

            set
            {
                // The value is stored, then clamped to -10..10 before the event fires: 15 becomes
                // 10 and -12 becomes -10.
                rate = value;
                if (rate < -10)
                    rate = -10;
                if (rate > 10)
                    rate = 10;
                OnPropertyChanged(new PropertyChangedEventArgs("Rate"));
            }
        }
        //播音次数
        private int count;

        /// <summary>
        /// 播音次数：1---10，默认为2
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }

            set
            {
                // Clamped to 1..10 the same way: 0 becomes 1 and 12 becomes 10.
                count = value;
                if (count < 1)
                    count = 1;
                if (count > 10)
                    count = 10;
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            }
        }

        /// <summary>
        /// 复制一个插播任务，所有属性一同复制
        /// </summary>
        /// <param name="item"></param>
        public void Copy(VoiceItem item)
        {
            // Copies from this item into the argument. SN is not copied, and the target's fields
            // are written directly, so the target raises no PropertyChanged for these values.
            item.text = text;
            item.time = time;
            item.used = used;
            item.volume = volume;
            item.rate = rate;
            item.count = count;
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
    /// 广播任插播任务表，Voice.xml
    /// </summary>
    [Serializable]
    public class VoiceList
    {
        /// <summary>
        /// 返回或存放插播任务表的文件名
        /// </summary>
        public string FileName;
        /// <summary>
        /// 插播任务顺序号列表
        /// </summary>
        public List<VoiceItem> Items;

        /// <summary>
        /// 构造函数
        /// </summary>
        public VoiceList()
        {
            // Items is never null after construction, which SetNumber and Sort rely on.
            Items = new List<VoiceItem>();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="file">文件名</param>
        public VoiceList(string file)
        {
            Items = new List<VoiceItem>();
            FileName = file;
        }

        /// <summary>
        /// 重排插播任务顺序号(1,2,3,……)
        /// </summary>
        public void SetNumber()
        {
            // SN becomes the 1-based list position; an empty list is left untouched.
            for (int i = 0; i < Items.Count; i++)
                Items[i].SN = i + 1;
        }

        /// <summary>
        /// 保存插播任务到文件
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                // File.Create creates or truncates the file, and the serializer writes Items
                // together with the public FileName field.
                using (FileStream stream = File.Create(FileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VoiceList));
                    serializer.Serialize(stream, this);
                    stream.Close();
                }
                return true;
            }
            catch
            {
                // Any exception, including a null or invalid FileName, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// 静态方法。从指定的文件读取插播任务。
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        static public VoiceList Load(string FileName)
        {
            VoiceList list = null;
            // A missing file gives an empty list with FileName set; nothing is written until Save.
            if (!File.Exists(FileName))
            {
                list = new VoiceList(FileName);
                list.FileName = FileName;
                return list;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(VoiceList));
            try
            {
                using (FileStream file = File.Open(FileName, FileMode.Open, FileAccess.Read))
                {
                    // A file that deserializes to something other than VoiceList leaves list null;
                    // the next line throws and the catch returns an empty list. Items are not
                    // sorted or renumbered on load.
                    list = serializer.Deserialize(XmlReader.Create(file)) as VoiceList;
                    list.FileName = FileName;
                    return list;
                }
            }
            catch
            {
                list = new VoiceList(FileName);
                list.FileName = FileName;
                return list;
            }
        }
                
        /// <summary>
        /// 按插播时段大小进行排序的方法。
        /// </summary>
        public void Sort()
        {
            // temp is a scratch item that serves as the third slot of each exchange.
            VoiceItem temp = new VoiceItem();
            // For each i, every later j with a smaller Time exchanges contents with i, so position
            // i ends up with the smallest remaining Time. Times 300,100,200 become 100,300,200 at
            // i=0 and 100,200,300 at i=1.
            for (int i = 0; i < Items.Count-1; i++)
            {
                for (int j = i+1; j < Items.Count; j++)
                {
                    if (Items[i].Time > Items[j].Time)
                    {
                        // Contents move between the existing objects rather than the objects
                        // moving in the list, so each list position keeps its own VoiceItem
                        // instance and that instance's event subscribers.
                        Items[i].Copy(temp);
                        Items[j].Copy(Items[i]);
                        temp.Copy(Items[j]);
                    }
                }
            }
            // Copy does not move SN, so this renumbering is what makes SN follow the new order and
            // raise change events.
            SetNumber();
        }
    }
}
